/*
 * Tree view item model for a WCFFault, showing its inner exception's message as text and that
 * exception's stack trace as tooltip.
 */
using EVDEVAN.Core.WCF;
using System;

namespace EVDEVAN.Core.WPF
{
  public class WCFFaultViewModel:TreeViewItemViewModel
  {
    public override string DisplayString
    {
      get
      {
        // Strips only leading and trailing CR and LF characters.
        return base.DisplayString.Trim(new char[]{'\r','\n'});
      }
    }
    public override Object ToolTip
    {
      get
      {
        return ((WCFFault)this.Tag).InnerException.StackTrace;
      }
    }
    /// <summary>
    /// tag.InnerException must be non-null, because its Message is read here.
    /// </summary>
    public WCFFaultViewModel(WCFFault tag, TreeViewItemViewModel parentViewModel):
          base(tag,parentViewModel,tag.InnerException.Message,true)
    {
    }

  }
}
