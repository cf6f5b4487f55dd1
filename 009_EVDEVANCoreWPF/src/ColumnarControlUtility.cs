/*
 * Computes one size from a multi-binding's values: either a fixed minimum, or a percentage of a
 * parent dimension that is never allowed below that minimum. Each input that is missing or not a
 * boxed double falls back to a default instead of making the conversion fail.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EVDEVAN.Core.WPF
{
    #region PointToStringConverter
    [ValueConversion(typeof(ColumnarControl), typeof(double))]
    public class ColumnarControlUtility : IMultiValueConverter
    {
        #region ColumnarControlUtility.PointDescriptor enum
        public enum PointDescriptor : int
        { LeftX = 0, LeftY = 1,
          RightX = 2, RightY = 3
        }
        #endregion

        #region IMultiValueConverter Members
        public object Convert(object[] inputValue, Type targetType, object parameter, CultureInfo culture)
        {
            double MinimumDimension;
            try
            {
                // Unboxing accepts only a boxed double; a boxed int, null or an array too short
                // for this index throws, and the default of 500 is used.
                MinimumDimension = (double)inputValue[0];
            }
            catch (Exception)
            {
                MinimumDimension = 500;
            }

            double Result;
            // The parameter must be null or a string, and only "ParentOfPercent" reads inputs 1
            // and 2. Example: parent 1920 at 25 percent gives 480, which is raised to the minimum
            // of 500; at 50 percent it gives 960.
            if ((String)parameter == "ParentOfPercent")
            {
                double PercentValue;
                try
                {
                    PercentValue = (double)inputValue[1];
                }
                catch (Exception)
                {
                    PercentValue = 100;
                }
                double ParentDimension;
                try
                {
                    ParentDimension = (double)inputValue[2];
                }
                catch (Exception)
                {
                    ParentDimension = 1920;
                }

                Result = (ParentDimension * PercentValue) / 100;
                if (Result < MinimumDimension)
                {
                    Result = MinimumDimension;
                }
            }
            else
            {
                Result = MinimumDimension;
            }

            return (Result);
        }

        /// <summary>
        /// No source values are produced, so a binding cannot write back through this converter.
        /// </summary>
        public object[] ConvertBack(object inputValue, Type[] targetType, object parameter, CultureInfo culture)
        {
            return (null);
        }
        #endregion
    }
    #endregion
}
