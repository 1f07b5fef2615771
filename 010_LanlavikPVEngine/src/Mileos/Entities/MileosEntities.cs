/*
 * Holds error codes, phase names and the Newtonsoft.Json data shapes for Mileos request parameters
 * and result payloads. Most results share an envelope: a "messages" key and a "data" key holding a
 * list. [JsonProperty] maps each C# property to its snake_case JSON key. [JsonIgnore] properties,
 * such as the local Guid ids, are left out of the JSON in both directions, so code must set them
 * after deserializing. The plot-scoped wrappers pair a local Guid with the int Mileos plot id and
 * a list; they have no attributes, so they serialize under their C# property names.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lanlavik.PV.Engine.Mileos.Entities
{
    /// <summary>
    /// The codes are plain string constants, compared by value against the code text of a
    /// MileosMessage. Being const, each value is copied into any calling assembly when it is
    /// compiled.
    /// </summary>
    public static class MileosErrorCodes
    {
        public const string PlotNotFound = "FP1";
        public const string CalculationWait = "WAIT";
        public const string MissingWeather = "FW1";
        public const string NumberInconsistentWeatherData = "FW2";
        public const string NotEnoughWeatherForCalculations = "FW3";
        public const string DateProblemInWeatherData = "FW4";
        public const string InconsitentWeatherDate = "FW5";
        public const string InconsitentCalculationStartDate = "FD1";
        public const string BadTreatmentsData = "FT1";
        public const string BadObservationData = "FO1";
        public const string BadWashoutData = "FR1";
        public const string BadIrrigationData = "FC1";
        public const string MissingData = "FMD";
        public const string CustomError = "CUSTOMERROR";

        /// <summary>
        /// The codes from here down are left out of GetAllCodesForGetIndices. That includes
        /// IotDeviceNotFound, even though its value starts with "FW" like the weather codes that
        /// are listed.
        /// </summary>
        public const string CustomErrorInAddPlot = "CUSTOMERRORADDPLOT";
        public const string CustomErrorInUpdatePlot = "CUSTOMERRORPUDATEPLOT";
        public const string ProductNotFound = "FI1";
        public const string UnrecognizedVariety = "FV1";
        public const string MissingVariety = "FV2";
        public const string VarietyDoesNotExist = "FV3";
        public const string IotDeviceNotFound = "FW6";
        public const string MissingPlantation = "FP2";
        public const string MissingLatitude = "FP4";
        public const string MissingLongitude = "FP5";
        public const string BadOrderPhases = "FP10";
        /// <summary>
        /// Builds a new list on each call, so a caller can add or remove items without changing
        /// what later calls return. It holds the fourteen codes declared from PlotNotFound through
        /// CustomError, in declaration order.
        /// </summary>
        public static List<string> GetAllCodesForGetIndices()
        {
            return new List<string>() 
            { 
                PlotNotFound, CalculationWait, MissingWeather, NumberInconsistentWeatherData,
                NotEnoughWeatherForCalculations, DateProblemInWeatherData, InconsitentWeatherDate,
                InconsitentCalculationStartDate, BadTreatmentsData, BadObservationData, BadWashoutData,
                BadIrrigationData, MissingData, CustomError
            };
        }
    }

    /// <summary>
    /// FarmId is ignored by the serializer, so a deserialized farmer always has Guid.Empty there
    /// until code assigns it.
    /// </summary>
    public class MileosFarmer
    {
        // farm id
        [JsonIgnore]
        public Guid FarmId { get; set; }

        [JsonProperty("farmer_code")]
        public string FarmerCode { get; set; }

        /// <summary>
        /// The JSON key "name" feeds LastName, while the first name comes from its own "firstname"
        /// key.
        /// </summary>
        [JsonProperty("name")]
        public string LastName { get; set; }

        [JsonProperty("firstname")]
        public string FirstName { get; set; }

        [JsonProperty("society")]
        public string Society { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("phone_number")]
        public string PhoneNumber { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("zipcode")]
        public string ZipCode { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }
    }

    /// <summary>
    /// Messages here is a single object, whereas MileosIndicesResult takes a JSON array under the
    /// same key. Each class must match the shape its payload actually uses, or deserialization
    /// fails.
    /// </summary>
    public class MileosFarmerResult
    {
        [JsonProperty("messages")]
        public MileosMessage Messages { get; set; }

        [JsonProperty("data")]
        public List<MileosFarmer> MileosFarmers { get; set; }
    }

    public class MileosIndicesResult
    {
        [JsonProperty("messages")]
        public List<MileosMessage> Messages { get; set; }

        [JsonProperty("data")]
        public List<MileosIndices> Data { get; set; }
    }

    /// <summary>
    /// BeginAt and EndAt are non-nullable. If a key is missing, the property keeps
    /// DateTime.MinValue instead of null.
    /// </summary>
    public class MileosIrrigation
    {
        [JsonProperty("begin_at")]
        public DateTime BeginAt { get; set; }

        [JsonProperty("end_at")]
        public DateTime EndAt { get; set; }

        [JsonProperty("water_dose")]
        public double WaterDose { get; set; }

        [JsonProperty("dose_unit")]
        public string DoseUnit { get; set; }

        /// <summary>
        /// WorkedSurface is never written to or read from JSON, so it only carries a value that
        /// code sets locally.
        /// </summary>
        [JsonIgnore]
        public decimal WorkedSurface { get; set; }
    }

    public class MileosIrrigationsResult
    {
        [JsonProperty("messages")]
        public MileosMessage Result { get; set; }

        [JsonProperty("data")]
        public List<MileosIrrigation> Irrigations { get; set; }
    }

    /// <summary>
    /// Url is excluded from serialization, so the serialized login body holds only the username and
    /// password keys.
    /// </summary>
    public class MileosLoginParam
    {
        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
        
        [JsonIgnore]
        public string Url { get; set; }
    }

    public class MileosLoginResult
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// If expires_in is missing, ExpiresIn stays 0.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }

    public class MileosMessage
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// StatusDate and ArchivedDate are nullable, so a missing or null key stays null. The begin and
    /// end dates, by contrast, fall back to DateTime.MinValue.
    /// </summary>
    public class MileosPlotAdvisor
    {
        [JsonProperty("advisor_id")]
        public int AdvisorId { get; set; }

        [JsonProperty("begin_at")]
        public DateTime BeginDate { get; set; }

        [JsonProperty("end_at")]
        public DateTime EndDate { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("status_date")]
        public DateTime? StatusDate { get; set; }

        [JsonProperty("archived_at")]
        public DateTime? ArchivedDate { get; set; }
    }

    /// <summary>
    /// Carries only the advisor id and its date range, without the status fields that
    /// MileosPlotAdvisor reads back.
    /// </summary>
    public class MileosPlotAdvisorParam
    {
        [JsonProperty("advisor_id")]
        public int AdvisorId { get; set; }

        [JsonProperty("begin_at")]
        public DateTime BeginDate { get; set; }

        [JsonProperty("end_at")]
        public DateTime EndDate { get; set; }
    }

    public class MileosPlotAdvisorResult
    {
        [JsonProperty("messages")]
        public MileosMessage Messages { get; set; }

        [JsonProperty("data")]
        public List<MileosPlotAdvisor> Advisors { get; set; }
    }

    /// <summary>
    /// Has no JSON attributes, so Newtonsoft would write PlotId, MileosPlotId and Advisors under
    /// those exact names.
    /// </summary>
    public class MileosPlotAdvisors
    {
        public Guid PlotId { get; set; }

        public int MileosPlotId { get; set; }
        
        public List<MileosPlotAdvisorParam> Advisors { get; set; }
    }

    public class MileosPlotFilter
    {
        [JsonProperty("farmer")]
        public string Farmer { get; set; }

        [JsonProperty("organism")]
        public string Organism { get; set; }

        [JsonProperty("contract")]
        public string Contract { get; set; }
    }

    public class MileosPlotIrrigations
    {
        public Guid PlotId { get; set; }

        public int MileosPlotId { get; set; }

        public List<MileosIrrigation> Irrigations { get; set; }
    }

    /// <summary>
    /// Used both as the body sent for a plot and as each item in MileosPlotResult.Data. With
    /// default serializer settings, null properties are still written as JSON null. For example, a
    /// new plot with MileosPlotId unset is sent as "id": null.
    /// </summary>
    public class MileosPlotParam
    {
        // mileos id
        [JsonProperty("id")]
        public int? MileosPlotId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("zipcode")]
        public int? Zipcode { get; set; }

        [JsonProperty("variety")]
        public string Variety { get; set; }

        [JsonProperty("variety_code")]
        public string VarietyCode { get; set; }

        [JsonProperty("phases")]
        public List<MileosPlotPhaseParam> Phases { get; set; }

        [JsonProperty("harvest")]
        public MileosPlotHarvestParam Harvest { get; set; }

        [JsonProperty("plot_code")]
        public string PlotCode { get; set; }

        [JsonProperty("farmer")]
        public string Farmer { get; set; }
        
        [JsonProperty("organism")]
        public string Organism { get; set; }
        
        [JsonProperty("contract")]
        public string Contract { get; set; }

        [JsonProperty("device_iot")]
        public MileosDeviceIot DeviceIot { get; set; }

        [JsonProperty("treatments")]
        public List<MileosTreatment> Treatments { get; set; }

        /// <summary>
        /// Latitude and Longitude are nullable decimals, so an absent key stays null instead of 0.
        /// </summary>
        [JsonProperty("latitude")]
        public decimal? Latitude { get; set; }

        [JsonProperty("longitude")]
        public decimal? Longitude { get; set; }

        [JsonProperty("observations")]
        public List<string> Observations { get; set; }

        // controled plot surface
        [JsonProperty("area")]
        public decimal? Surface { get; set; }

        /// <summary>
        /// PlotId and FarmId are local keys only. They never reach the JSON and come back as
        /// Guid.Empty after deserializing.
        /// </summary>
        [JsonIgnore]
        public Guid PlotId { get; set; }

        [JsonIgnore]
        public Guid FarmId { get; set; }

    }

    /// <summary>
    /// Date is a string, so the text is passed through as-is and not parsed into a DateTime.
    /// </summary>
    public class MileosPlotPhaseParam
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("date")]
        public string Date { get; set; }
    }

    /// <summary>
    /// Datetime is kept as raw text like the phase dates. Yield is nullable, so it stays null when
    /// absent.
    /// </summary>
    public class MileosPlotHarvestParam
    {
        [JsonProperty("datetime")]
        public string Datetime { get; set; }

        [JsonProperty("yield")]
        public decimal? Yield { get; set; }
    }

    public class MileosPlotRainCorrections
    {
        public Guid PlotId { get; set; }

        public int MileosPlotId { get; set; }

        public List<MileosRainCorrection> Corrections { get; set; }
    }

    /// <summary>
    /// Errors is ignored by the serializer. It only holds a value that code assigns after
    /// deserializing the payload.
    /// </summary>
    public class MileosPlotResult
    {
        [JsonProperty("messages")]
        public MileosMessage Result { get; set; }

        [JsonIgnore]
        public MileosErrors Errors { get; set; }

        [JsonProperty("data")]
        public List<MileosPlotParam> MileosPlot { get; set; }

    }

    public class MileosPlotTreatments
    {
        public Guid PlotId { get; set; }

        public int MileosPlotId { get; set; }

        public List<MileosTreatment> Treatments { get; set; }
    }

    public class MileosRainCorrection
    {
        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("correction_before_treatment")]
        public decimal? BeforeTreatment { get; set; }

        [JsonProperty("correction_after_treatment")]
        public decimal? AfterTreatment { get; set; }
    }

    public class MileosRainCorrectionsResult
    {
        [JsonProperty("messages")]
        public MileosMessage Result { get; set; }

        [JsonProperty("data")]
        public List<MileosRainCorrection> RainCorrections { get; set; }
    }

    /// <summary>
    /// Has no JSON attributes. CreatedMileosPlotId is nullable, so null means no id was set.
    /// </summary>
    public class MileosSendPlotResult
    {
        public MileosErrors Errors { get; set; }
        public Guid PlotId { get; set; }
        public int? CreatedMileosPlotId { get; set; }
    }

    public class MileosOrganismsResult
    {
        [JsonProperty("messages")]
        public MileosMessage Result { get; set; }

        [JsonProperty("data")]
        public List<Common.Mileos.MileosOrganism> Organisms { get; set; }
    }

    public class MileosTechniciansResult
    {
        [JsonProperty("messages")]
        public MileosMessage Result { get; set; }

        [JsonProperty("data")]
        public List<Common.Mileos.MileosTechnician> Technicians { get; set; }
    }

    /// <summary>
    /// Only TreatedAt, ProductName, ProductAmm, Persistence, ProductDose and DoseUnit go into the
    /// JSON. ProductId, ProductType and WashoutResistance stay local.
    /// </summary>
    public class MileosTreatment
    {
        [JsonProperty("treated_at")]
        public DateTime TreatedAt { get; set; }

        [JsonIgnore]
        public int ProductId { get; set; }

        [JsonIgnore]
        public string ProductType { get; set; }

        [JsonProperty("product_name")]
        public string ProductName { get; set; }

        [JsonProperty("product_amm")]
        public string ProductAmm { get; set; }

        /// <summary>
        /// Persistence is nullable, so a null value is written as JSON null under default settings.
        /// </summary>
        [JsonProperty("persistence")]
        public int? Persistence { get; set; }

        [JsonIgnore]
        public int WashoutResistance { get; set; }

        [JsonProperty("product_dose")]
        public double ProductDose { get; set; }

        [JsonProperty("dose_unit")]
        public string DoseUnit { get; set; }
    }

    public class MileosVariety
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }
    }

    /// <summary>
    /// These are static readonly fields, not const. They are read at run time rather than copied
    /// into callers, but they cannot be used as switch case labels or attribute arguments.
    /// </summary>
    public static class MileosPhaseName
    {
        public static readonly string Plantation = "PLANTATION";
        public static readonly string Raising30Percent = "30PERCENT-EMERGENCE";
        public static readonly string ActiveGrowth = "RAPID-HAULM-GROWTH";
        public static readonly string StabilizedGrowth = "STABLE-CANOPY";
        public static readonly string HaulmStripping = "HAULM-DESSICATION";
        public static readonly string HaulmSenescence = "HAULM-SENESCENCE";
    }
}
