namespace Lanlavik.PV.Core.Action.InputAction
{
    using System;
    using System.Globalization;
    using Lanlavik.ComponentModel;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Action;
    using Lanlavik.PV.Common.Weather;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    public class ActionWeatherView : EntityViewBase<ActionWeather>
    {
        public static readonly ViewValueProperty<ActionWeather, ActionWeatherView, Nullable<int>> WindDirectionIdProperty = new ViewValueProperty<ActionWeather, ActionWeatherView, Nullable<int>>("WindDirectionId");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<ActionWeather, ActionWeatherView> ActionWeatherViewInstance = new EntityInstanceProperty<ActionWeather, ActionWeatherView>();
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActionWeather, ActionWeatherView, Guid> IdProperty = new EntityValueProperty<ActionWeather, ActionWeatherView, Guid>("Id");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActionWeather, ActionWeatherView, Nullable<decimal>> HygrometryProperty = new EntityValueProperty<ActionWeather, ActionWeatherView, Nullable<decimal>>("Hygrometry");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActionWeather, ActionWeatherView, Nullable<decimal>> TemperatureProperty = new EntityValueProperty<ActionWeather, ActionWeatherView, Nullable<decimal>>("Temperature");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActionWeather, ActionWeatherView, Nullable<decimal>> ThreeDaysPrecipitationProperty = new EntityValueProperty<ActionWeather, ActionWeatherView, Nullable<decimal>>("ThreeDaysPrecipitation");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActionWeather, ActionWeatherView, Nullable<int>> WeatherKindIdProperty = new EntityValueProperty<ActionWeather, ActionWeatherView, Nullable<int>>("WeatherKindId");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActionWeather, ActionWeatherView, Nullable<decimal>> WindDirectionProperty = new EntityValueProperty<ActionWeather, ActionWeatherView, Nullable<decimal>>("WindDirection");
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActionWeather, ActionWeatherView, Nullable<decimal>> WindSpeedProperty = new EntityValueProperty<ActionWeather, ActionWeatherView, Nullable<decimal>>("WindSpeed");

        static ActionWeatherView()
        {
            HygrometryProperty.MinValue = 0;
            HygrometryProperty.MaxValue = 100;
            ThreeDaysPrecipitationProperty.MinValue = (Decimal)0.0M;
            ThreeDaysPrecipitationProperty.MaxValue = (Decimal)9999.9;
            WindSpeedProperty.MinValue = 0;
            WindSpeedProperty.MaxValue = 999;
        }

        [DependOn("WindDirection")]
        public Nullable<int> WindDirectionId
        {
            get
            {
                return this.GetWindDirectionId(this.WindDirection);
            }

            set
            {
                this.BeginEdit();
                this.WindDirection = this.GetWindDirection(value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get
            {
                return this.GetValue(IdProperty);
            }

            set
            {
                this.SetValue(IdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<decimal> Hygrometry
        {
            get
            {
                return this.GetValue(HygrometryProperty);
            }

            set
            {
                this.SetValue(HygrometryProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<decimal> Temperature
        {
            get
            {
                return this.GetValue(TemperatureProperty);
            }

            set
            {
                this.SetValue(TemperatureProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<decimal> ThreeDaysPrecipitation
        {
            get
            {
                return this.GetValue(ThreeDaysPrecipitationProperty);
            }

            set
            {
                this.SetValue(ThreeDaysPrecipitationProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> WeatherKindId
        {
            get
            {
                return this.GetValue(WeatherKindIdProperty);
            }

            set
            {
                this.SetValue(WeatherKindIdProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<decimal> WindDirection
        {
            get
            {
                return this.GetValue(WindDirectionProperty);
            }

            set
            {
                this.SetValue(WindDirectionProperty, value);
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<decimal> WindSpeed
        {
            get
            {
                return this.GetValue(WindSpeedProperty);
            }

            set
            {
                this.SetValue(WindSpeedProperty, value);
            }
        }

        [DependOn("WindDirectionId")]
        public string WindDirectionLabel
        {
            get
            {
                if (!this.WindDirectionId.HasValue)
                {
                    return null;
                }

                LookupWindDirection dependenceFromWindDirectionToLabel = this.Module.InstanceFor<LookupWindDirectionDataProvider>(LookupWindDirectionDataProvider.Description).GetEntity(this.WindDirectionId.Value);

                if (dependenceFromWindDirectionToLabel == null)
                {
                    return null;
                }

                return dependenceFromWindDirectionToLabel.Name;
            }
        }

        [DependOn("WeatherKindId")]
        public string WeatherKindLabel
        {
            get
            {
                if (!this.WeatherKindId.HasValue)
                {
                    return null;
                }

                LookupWeatherKind dependenceFromWeatherKindToLabel = this.Module.InstanceFor<LookupWeatherKindDataProvider>(LookupWeatherKindDataProvider.Description).GetEntity(this.WeatherKindId.Value);

                if (dependenceFromWeatherKindToLabel == null)
                {
                    return null;
                }

                return dependenceFromWeatherKindToLabel.Name;
            }
        }

        [DependOn("WeatherKindLabel")]
        [DependOn("Temperature")]
        [DependOn("Hygrometry")]
        [DependOn("WindDirectionLabel")]
        [DependOn("WindSpeed")]
        public string WeatherSummary
        {
            get
            {
                string weatherSummary = null;

                if (this.WeatherKindLabel != null)
                {
                    weatherSummary = this.WeatherKindLabel;
                }

                if (this.Temperature.HasValue)
                {
                    if (weatherSummary != null)
                    {
                        weatherSummary += ", ";
                    }

                    weatherSummary += string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Action.InputActionForm.WeatherSummaryTemperatureWithUnit"), this.Temperature, WeatherHelper.GetTemperatureUnit(this.Module).Symbol);
                }

                if (this.Hygrometry.HasValue)
                {
                    if (weatherSummary != null)
                    {
                        weatherSummary += ", ";
                    }

                    weatherSummary += string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Action.InputActionForm.WeatherSummaryHygrometryWithUnit"), this.Hygrometry, WeatherHelper.GetHygrometryUnit(this.Module).Symbol);
                }

                if (this.WindDirectionLabel != null || this.WindSpeed.HasValue)
                {
                    if (weatherSummary != null)
                    {
                        weatherSummary += ", ";
                    }

                    weatherSummary += string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Action.InputActionForm.WeatherSummaryWindWithUnit"), this.WindDirectionLabel, this.WindSpeed, this.WindSpeed.HasValue ? WeatherHelper.GetWindSpeedUnit(this.Module).Symbol : null);
                }

                if (weatherSummary != null)
                {
                    return weatherSummary;
                }

                return string.Empty;
            }
        }

        private Nullable<int> GetWindDirectionId(Nullable<decimal> windDirection)
        {
            if (!windDirection.HasValue)
            {
                return null;
            }

            BusinessResult businessResult;
            var lookupWindDirections = this.Module.InstanceFor<LookupWindDirectionDataProvider>(LookupWindDirectionDataProvider.Description).GetEntities(new LookupWindDirectionFilter(), out businessResult);

            if (!businessResult.IsSuccess)
            {
                return null;
            }

            foreach (var lookupWindDirection in lookupWindDirections)
            {
                if (windDirection >= lookupWindDirection.MinValue && windDirection < lookupWindDirection.MaxValue)
                {
                    return lookupWindDirection.Id;
                }
            }

            return (int)Lanlavik.PV.Common.Weather.WindDirection.Variable;
        }

        private Nullable<decimal> GetWindDirection(Nullable<int> windDirectionId)
        {
            if (!windDirectionId.HasValue)
            {
                return null;
            }

            LookupWindDirection lookupWindDirection = this.Module.InstanceFor<LookupWindDirectionDataProvider>(LookupWindDirectionDataProvider.Description).GetEntity(windDirectionId.Value);

            if (lookupWindDirection == null)
            {
                return null;
            }

            if (lookupWindDirection.Id == (int)Lanlavik.PV.Common.Weather.WindDirection.Variable)
            {
                return decimal.Zero;
            }

            return (lookupWindDirection.MinValue + lookupWindDirection.MaxValue) / 2;
        }
    }
}
