/*
 * Adds read-only text columns to a farm group: each joins one field of every basket in
 * FarmBaskets, in list order, with newlines between them. Each property rebuilds its string on
 * every read. Each gives an empty string when the list is null or has no items.
 */
namespace Lanlavik.PV.Core.Mobility.WizardOrganismMobility
{
    using Lanlavik.PV.Common.Third.Farm;
    using Lanlavik.Windows.Data;
    using System.Text;

    public partial class FarmGroupBasketView : EntityViewBase<FarmGroupBasket>
    {
        /// <summary>
        /// Example: baskets with codes A, B and C give "A", newline, "B", newline, "C"; a single
        /// basket gives its code alone.
        /// </summary>
        public string FarmCodes
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                // A null list skips the loop, so the result is an empty string.
                if (FarmBaskets != null)
                {
                    int index = 0;
                    foreach (FarmBasketView farmBasket in FarmBaskets)
                    {
                        // With the post-increment, the separator goes before every item but the
                        // first, so the text never ends in a newline.
                        if (index++ > 0)
                        {
                            builder.Append('\n');
                        }
                        // A null Code appends nothing but keeps its separator; codes A, null, C
                        // give "A", two newlines, "C", so the blank line still marks that basket.
                        builder.Append(farmBasket.Code);
                    }
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Same join as FarmCodes over Name; the five properties differ only in the field read, so
        /// a change of format must be made in each.
        /// </summary>
        public string FarmNames
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                if (FarmBaskets != null)
                {
                    int index = 0;
                    foreach (FarmBasketView farmBasket in FarmBaskets)
                    {
                        if (index++ > 0)
                        {
                            builder.Append('\n');
                        }
                        builder.Append(farmBasket.Name);
                    }
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Same join over CityName.
        /// </summary>
        public string FarmCityNames
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                if (FarmBaskets != null)
                {
                    int index = 0;
                    foreach (FarmBasketView farmBasket in FarmBaskets)
                    {
                        if (index++ > 0)
                        {
                            builder.Append('\n');
                        }
                        builder.Append(farmBasket.CityName);
                    }
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Same join over PACIdentification.
        /// </summary>
        public string FarmPACIdentifications
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                if (FarmBaskets != null)
                {
                    int index = 0;
                    foreach (FarmBasketView farmBasket in FarmBaskets)
                    {
                        if (index++ > 0)
                        {
                            builder.Append('\n');
                        }
                        builder.Append(farmBasket.PACIdentification);
                    }
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Same join over Siret.
        /// </summary>
        public string FarmSirets
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                if (FarmBaskets != null)
                {
                    int index = 0;
                    foreach (FarmBasketView farmBasket in FarmBaskets)
                    {
                        if (index++ > 0)
                        {
                            builder.Append('\n');
                        }
                        builder.Append(farmBasket.Siret);
                    }
                }
                return builder.ToString();
            }
        }
    }
}
