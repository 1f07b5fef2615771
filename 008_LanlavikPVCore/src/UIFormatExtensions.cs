/*
 * Sets up numeric value property descriptors with a fixed number of integer digits, a rejected
 * minus sign and matching display and input patterns. GenerateFormatText builds decimal patterns
 * from '#' and '0' placeholders; the input variant also inserts group commas.
 */
using Lanlavik.PV.Common;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Core
{
    public static class UIFormatExtensions
    {
        public static void ApplyIntegerFormat<TEntity, TEntityView, TPropertyValue>(this ValuePropertyDescriptor<TEntity, TEntityView, TPropertyValue> property, int intNb)
            where TEntity : class
            where TEntityView : Lanlavik.Windows.Data.Internal.ViewBase<TEntity>
        {
            property.MinValue = 0;
            // For intNb 3 this gives 999. Above 9 digits the string overflows int.Parse, and intNb
            // 0 gives an empty string that int.Parse rejects.
            property.MaxValue = int.Parse(new string('9', intNb));
            property.FixedInteger = true;
            property.FormatText = new string('#', intNb);
            property.InputFormatText = new string('#', intNb);
            property.FilterChar = "-";
            property.FilterCharMode = FilterCharMode.Reject;
        }

        public static void ApplyDecimalFormat<TEntity, TEntityView, TPropertyValue>(this ValuePropertyDescriptor<TEntity, TEntityView, TPropertyValue> property, int intNb, int displayDecimalNb, int inputDecimalNb)
            where TEntity : class
            where TEntityView : Lanlavik.Windows.Data.Internal.ViewBase<TEntity>
        {
            property.FixedDecimal = true;
            property.FixedInteger = true;
            property.FormatText = GenerateFormatText(intNb, displayDecimalNb, inputDecimalNb);
            property.InputFormatText = GenerateFormatText(intNb, displayDecimalNb, inputDecimalNb, true);
            property.FilterChar = "-";
            property.FilterCharMode = FilterCharMode.Reject;
        }

       
        public static string GenerateFormatText(int intNb, int displayDecimalNb, int inputDecimalNb, bool isInputFormat = false)
        {
            if (intNb <= 0 || displayDecimalNb < 0 || inputDecimalNb < 0)
            {
                throw new ArgumentException("Invalid parameters");
            }

            StringBuilder format = new StringBuilder();
            // Emits intNb-1 '#' and leaves the last integer digit to "0.". Example intNb 7,
            // display 2, input 3: the input pattern is "#,###,##0.00#" and the display pattern is
            // "######0.00#".
            for (int posNb = intNb; posNb > 1; posNb--)
            {
                if (isInputFormat && posNb % 3 == 0 && posNb != intNb)
                {
                    format.Append(",");
                }

                format.Append("#");
            }

            format.Append("0.");
            format.Append('0', displayDecimalNb);
            // Optional decimal places equal input minus display, floored at zero, and are added to
            // the display pattern too.
            format.Append('#', Lanlavik.Math.Max(0, inputDecimalNb - displayDecimalNb));

            return format.ToString();
        }
    }
}
