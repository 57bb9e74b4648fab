/*
 * Plain data classes that Newtonsoft.Json serializes into the JSON requests sent to the device.
 * Each request carries a "req" string and an integer "id" from BaseRequest, and subclasses add
 * their own fields at the same level through inheritance. Request-specific payloads either sit
 * directly on the request or in a nested data object under keys such as "file", "time" or
 * "params". JsonProperty attributes fix the wire key names, so a C# property can be renamed freely
 * but its attribute string cannot.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SolvoRo.Communication
{
    /// <summary>
    /// Newtonsoft writes inherited properties into the same JSON object, so every request shares
    /// the top-level "req" and "id" keys beside its own fields.
    /// </summary>
    public class BaseRequest
    {
        [JsonProperty("req")]
        public string Request { get; set; }

        [JsonProperty("id")]
        public Int32 Id { get; set; }
    }

    public class EndedRequest : BaseRequest
    {
        [JsonProperty("end")]
        public int End { get; set; }

        /// <summary>
        /// JsonIgnore keeps this computed flag out of the payload. Only an End of exactly 1 counts,
        /// so 0, 2 or -1 all read as false.
        /// </summary>
        [JsonIgnore]
        public bool IsEnd { get => End == 1; }
    }

    public class PagedRequest : BaseRequest
    {
        [JsonProperty("page")]
        public int Page { get; set; }
    }

    /// <summary>
    /// Has the same "page" and "board_address" keys as RealtimeRequest without deriving from
    /// PagedRequest, so both produce the same JSON shape.
    /// </summary>
    public class ReadParametersRequest : BaseRequest
    {
        [JsonProperty("page")]
        public int Page { get; set; }

        [JsonProperty("board_address")]
        public int BoardAddress { get; set; }
    }

    public class RealtimeRequest : PagedRequest
    {
        [JsonProperty("board_address")]
        public int BoardAddress { get; set; }
    }

    public class SetParameterData
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Sent as a JSON number, so 3 goes out as 3.0 and not as a string.
        /// </summary>
        [JsonProperty("value")]
        public float Value { get; set; }
    }

    public class SetParameterRequest : BaseRequest
    {
        [JsonProperty("params")]
        public List<SetParameterData> Parameters { get; set; }

        [JsonProperty("board_address")]
        public int BoardAddress { get; set; }
    }

    public class SetDisplayParameterData
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Display parameters send their value as a JSON string, for example "12". The Int variant
        /// below uses the same keys but sends the number 12.
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }
    }

    public class SetDisplayParameterRequest : BaseRequest
    {
        [JsonProperty("board_address")]
        public int BoardAddress { get; set; }

        [JsonProperty("params")]
        public List<SetDisplayParameterData> Parameters { get; set; }
    }

    public class SetDisplayParameterIntData
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public int Value { get; set; }
    }

    public class SetDisplayParameterIntRequest : BaseRequest
    {
        [JsonProperty("board_address")]
        public int BoardAddress { get; set; }

        [JsonProperty("params")]
        public List<SetDisplayParameterIntData> Parameters { get; set; }
    }

    public class ConfigureAccessPointRequestData
    {
        [JsonProperty("ssid")]
        public string SSID { get; set; }

        [JsonProperty("pwd")]
        public string Password { get; set; }
    }

    public class ConfigureAccessPointRequest : BaseRequest
    {
        /// <summary>
        /// The wire key contains spaces and capitals and must match exactly as written.
        /// </summary>
        [JsonProperty("Flex Access Point")]
        public ConfigureAccessPointRequestData Data { get; set; }
    }

    public class ReadFileData
    {
        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("offset")]
        public int Offset { get; set; }
    }

    public class ReadFileRequest : BaseRequest
    {
        [JsonProperty("file")]
        public ReadFileData Data { get; set; }
    }

    public class WriteFileData
    {
        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("offset")]
        public int Offset { get; set; }

        /// <summary>
        /// Carries the file content as a string, beside the name, type and offset that place it in
        /// the file.
        /// </summary>
        [JsonProperty("chunk")]
        public String Data { get; set; }
    }

    /// <summary>
    /// Extends EndedRequest, so the "end" flag travels at the top level, next to the nested "file"
    /// object.
    /// </summary>
    public class WriteFileRequest : EndedRequest
    {
        [JsonProperty("file")]
        public WriteFileData Data { get; set; }
    }

    public class WriteDateTimeData
    {
        [JsonProperty("year")]
        public int Year { get; set; }

        [JsonProperty("month")]
        public int Month { get; set; }

        [JsonProperty("day")]
        public int Day { get; set; }

        /// <summary>
        /// Time fields use the short keys "hh", "mm" and "ss", while the date fields use full
        /// words.
        /// </summary>
        [JsonProperty("hh")]
        public int Hour { get; set; }

        [JsonProperty("mm")]
        public int Minute { get; set; }

        [JsonProperty("ss")]
        public int Second { get; set; }
    }

    public class WriteDateTimeRequest : BaseRequest
    {
        [JsonProperty("time")]
        public WriteDateTimeData Data { get; set; }
    }

    public class ChangeLightStatusRequest : BaseRequest
    {
        [JsonProperty("board_address")]
        public int BoardAddress { get; set; }

        /// <summary>
        /// An int rather than a bool, so it is serialized as a number such as 1 or 0, not true or
        /// false.
        /// </summary>
        [JsonProperty("light")]
        public int IsOn { get; set; }
    }

    /// <summary>
    /// Carries only the board address, with no target state.
    /// </summary>
    public class ChangeDefrostStatusRequest : BaseRequest
    {
        [JsonProperty("board_address")]
        public int BoardAddress { get; set; }
    }

    public class UpdatePeripheralParametersData
    {
        [JsonProperty("name")]
        public String Name { get; set; }
    }

    public class UpdatePeripheralParametersRequest : BaseRequest
    {
        [JsonProperty("file")]
        public UpdatePeripheralParametersData Data { get; set; }
    }

    public class LogReadDayRequest : PagedRequest
    {
        [JsonProperty("day")]
        public string Day { get; set; }
    }
}
