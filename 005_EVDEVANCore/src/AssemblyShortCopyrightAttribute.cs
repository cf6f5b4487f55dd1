using System;

namespace EVDEVAN.Core
{
    /// <summary>
    /// Holds the short copyright notice that AssemblyInfo.ShortCopyright reads back.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class AssemblyShortCopyrightAttribute : Attribute
    {
        private string short_copyright;

        public AssemblyShortCopyrightAttribute(string the_short_copyright)
        {
            this.short_copyright = the_short_copyright;
        }

        public string ShortCopyright
        {
            get { return this.short_copyright; }
        }
    }
}
