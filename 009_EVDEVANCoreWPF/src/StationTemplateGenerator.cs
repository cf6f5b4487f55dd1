using System;
using System.Text;

namespace EVDEVAN.Core.WPF
{
    /// <summary>
    /// Station names from a template: the run of '#' in the template is replaced by the index,
    /// written with as many digits as there are '#' (e.g. "UTS##" gives UTS00, UTS01, ...).
    /// </summary>
    public static class StationTemplateGenerator
    {
        public enum GenerationType
        {
            /// <summary>Digits 0-9.</summary>
            Numeric,
            /// <summary>Letters A-Z.</summary>
            Alphabetical,
            /// <summary>Digits then letters, 0-9A-Z.</summary>
            AlphaNumeric
        }

        private const string Digits = "0123456789";
        private const string Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        /// <summary>
        /// The name for index; null when the template has no '#' or the index does not fit in them.
        /// </summary>
        public static string Generate(string templateBase, int index, GenerationType type)
        {
            if (string.IsNullOrEmpty(templateBase) || index < 0)
                return null;
            int start = templateBase.IndexOf('#');
            if (start < 0)
                return null;
            int width = 0;
            while (start + width < templateBase.Length && templateBase[start + width] == '#')
                width++;
            string symbols = type == GenerationType.Numeric ? Digits : type == GenerationType.Alphabetical ? Letters : Digits + Letters;
            char[] number = new char[width];
            for (int i = width - 1; i >= 0; i--)
            {
                number[i] = symbols[index % symbols.Length];
                index /= symbols.Length;
            }
            if (index != 0)
                return null;
            return new StringBuilder(templateBase).Remove(start, width).Insert(start, number).ToString();
        }
    }
}
