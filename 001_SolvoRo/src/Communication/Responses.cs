/*
 * Classes that Newtonsoft.Json fills from the device's JSON replies. The common header is read
 * from "rep" and "id". PagedResponse builds on EndedResponse, so paged replies also carry the
 * "end" flag. Many replies carry only an "error" string. A few request shapes also live here, such
 * as ClearEventsRequest and the Wi-Fi connect payload. LogFileEncodedSamples has no JSON
 * attributes and holds samples as byte arrays.
 */
using SolvoRo.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SolvoRo.Communication
{
    /// <summary>
    /// Replies name their kind under "rep", not the "req" key used by requests. A key that is
    /// absent leaves the property at its default: a null string or an Id of 0.
    /// </summary>
    public class BaseResponse
    {
        [JsonProperty("rep")]
        public String Request { get; set; }

        [JsonProperty("id")]
        public Int32 Id { get; set; }
    }

    public class EndedResponse : BaseResponse
    {
        [JsonProperty("end")]
        public int End { get; set; }

        [JsonIgnore]
        public bool IsEnd { get => End == 1; }
    }

    /// <summary>
    /// Every paged reply also has the end flag. For example, "page":3,"end":1 gives Page 3 and
    /// IsEnd true.
    /// </summary>
    public class PagedResponse : EndedResponse
    {
        [JsonProperty("page")]
        public int Page { get; set; }
    }

    public class DeviceInfoData
    {
        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("value")]
        public String Value { get; set; }
    }

    public class DeviceInfoResponse : PagedResponse
    {
        [JsonProperty("data")]
        public List<DeviceInfoData> Data { get; set; }

        /// <summary>
        /// One inner list per board, each a list of the same name/value pairs as Data.
        /// </summary>
        [JsonProperty("boards")]
        public List<List<DeviceInfoData>> Boards { get; set; }
    }

    public class ListConfigurationFilesResponseData
    {
        [JsonProperty("name")]
        public String Name { get; set; }
    }

    public class ListConfigurationFilesResponse : BaseResponse
    {
        [JsonProperty("data")]
        public List<ListConfigurationFilesResponseData> Files { get; set; }
    }

    public class RealtimeData
    {
        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("value")]
        public float Value { get; set; }

        [JsonProperty("format")]
        public int Format { get; set; }

        [JsonProperty("uom")]
        public String UnitMeasure { get; set; }
    }

    public class RealtimeDataResponse : PagedResponse
    {
        [JsonProperty("board_address")]
        public int BoardAddress { get; set; }

        /// <summary>
        /// Activity and status arrive as ints and are not converted to bool or enum here.
        /// </summary>
        [JsonProperty("is_active")]
        public int IsActive { get; set; }

        [JsonProperty("dvs")]
        public int DeviceStatus { get; set; }

        [JsonProperty("data")]
        public List<RealtimeData> Data { get; set; }
    }

    /// <summary>
    /// Describes one editable parameter with its float limits, default and step. "pco" maps to
    /// Decimals and "prm" to Property.
    /// </summary>
    public class ParameterData
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public float Value { get; set; }

        [JsonProperty("min")]
        public float Min { get; set; }

        [JsonProperty("max")]
        public float Max { get; set; }

        [JsonProperty("def")]
        public float Default { get; set; }

        [JsonProperty("pco")]
        public int Decimals { get; set; }

        [JsonProperty("step")]
        public float Step { get; set; }

        [JsonProperty("uom")]
        public string UnitMeasure { get; set; }

        [JsonProperty("prm")]
        public string Property { get; set; }
    }

    public class DisplayParameterData
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// Unlike ParameterData, the value and the default are both strings, and there are no
        /// limits or step.
        /// </summary>
        [JsonProperty("def")]
        public string Default { get; set; }
    }

    public class ParametersDataResponse : PagedResponse
    {
        [JsonProperty("params")]
        public List<ParameterData> Parameters { get; set; }

        [JsonProperty("board_address")]
        public int BoardAddress { get; set; }
    }

    public class DisplayParametersDataResponse : PagedResponse
    {
        [JsonProperty("params")]
        public List<DisplayParameterData> Parameters { get; set; }

        [JsonProperty("board_address")]
        public int BoardAddress { get; set; }
    }

    public class SetParametersResponse : BaseResponse
    {
        /// <summary>
        /// Null when the reply has no "error" key. Nothing here decides whether an empty string
        /// means success.
        /// </summary>
        [JsonProperty("error")]
        public string Error { get; set; }
    }

    public class ConfigureAccessPointResponse : BaseResponse
    {
        [JsonProperty("error")]
        public String Error { get; set; }
    }

    public class UpdatePeripheralParametersResponse : BaseResponse
    {
        [JsonProperty("error")]
        public String Error { get; set; }
    }

    public class ChangeLightStatusResponse : BaseResponse
    {
        [JsonProperty("error")]
        public String Error { get; set; }
    }

    public class ChangeDefrostStatusResponse : BaseResponse
    {
        [JsonProperty("error")]
        public String Error { get; set; }
    }

    public class RequestRebootResponse : BaseResponse
    {
        [JsonProperty("error")]
        public String Error { get; set; }
    }

    public class DeleteConfigurationFilesResponse : BaseResponse
    {
        [JsonProperty("error")]
        public String Error { get; set; }
    }

    public class ReadLogDayData
    {
        [JsonProperty("name")]
        public String Day { get; set; }
    }

    public class ReadLogDaysResponse : BaseResponse
    {
        /// <summary>
        /// A public field, not a property. Newtonsoft still fills it from "data" because of the
        /// attribute.
        /// </summary>
        [JsonProperty("data")]
        public List<ReadLogDayData> Days;
    }

    public class ClearLogsResponse : BaseResponse
    {
        [JsonProperty("error")]
        public String Error { get; set; }
    }

    /// <summary>
    /// A paged request type despite this file's focus. It is serialized with "req" and "page" plus
    /// the board address.
    /// </summary>
    public class ClearEventsRequest : PagedRequest
    {
        [JsonProperty("board_address")]
        public int BoardAddress { get; set; }
    }

    public class ClearEventsResponse : BaseResponse
    {
        [JsonProperty("error")]
        public String Error { get; set; }
    }

    public class WriteDateTimeResponse : BaseResponse
    {
        [JsonProperty("error")]
        public String Error { get; set; }
    }

    public class WifiScanResponse : BaseResponse
    {
        [JsonProperty("aps")]
        public List<AccessPoint> AccessPoints { get; set; }
    }

    public class ConnectWifiRequestAccessPoint
    {
        [JsonProperty("ssid")]
        public string SSID { get; set; }

        [JsonProperty("pwd")]
        public string Password { get; set; }
    }

    public class ConnectWifiRequestRedirectionServer
    {
        /// <summary>
        /// The initializer supplies a default server name. A caller who builds ConnectWifiRequest
        /// without touching RedirectionServer still sends that name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; } = "relay.devicecloud.example";
    }

    public class ConnectWifiRequest : BaseRequest
    {
        [JsonProperty("ap")]
        public ConnectWifiRequestAccessPoint AccessPoint { get; set; }

        [JsonProperty("redirection_server")]
        public ConnectWifiRequestRedirectionServer RedirectionServer { get; set; } = new ConnectWifiRequestRedirectionServer();
    }

    public class ConnectWifiResponse : BaseRequest
    {
        [JsonProperty("error")]
        public String Error { get; set; }
    }

    public class DisconnectWifiResponse : BaseRequest
    {
        [JsonProperty("error")]
        public String Error { get; set; }
    }

    public class UpdateFirmwareResponse : BaseRequest
    {
        [JsonProperty("error")]
        public String Error { get; set; }
    }

    public class ReadFileResponseData
    {
        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("offset")]
        public int Offset { get; set; }

        /// <summary>
        /// The file content arrives as a string and is stored as received, with no decoding here.
        /// </summary>
        [JsonProperty("chunk")]
        public String Chunk { get; set; }
    }

    /// <summary>
    /// Extends EndedResponse, so each reply reports through IsEnd whether its "end" flag is 1.
    /// </summary>
    public class ReadFileResponse : EndedResponse
    {
        [JsonProperty("file")]
        public ReadFileResponseData Data { get; set; }
    }

    public class WriteFileResponse : BaseResponse
    {
        [JsonProperty("error")]
        public String Error { get; set; }
    }

    public class LogSampleValue
    {
        /// <summary>
        /// Each sample's values arrive as one string, and "names" is likewise one string. This
        /// class does not split either one.
        /// </summary>
        [JsonProperty("values")]
        public string Values { get; set; }
    }

    public class ReadLogSamples
    {
        [JsonProperty("names")]
        public string Names { get; set; }

        [JsonProperty("samples")]
        public List<LogSampleValue> Samples { get; set; }
    }

    public class LogReadDayResponse : PagedResponse
    {
        [JsonProperty("day")]
        public string Day { get; set; }

        [JsonProperty("log")]
        public ReadLogSamples Samples { get; set; }
    }

    /// <summary>
    /// Carries no JsonProperty attributes, so any serialization uses the C# names. Newtonsoft
    /// writes each byte[] as a base64 string.
    /// </summary>
    public class LogFileEncodedSamples
    {
        public string Names { get; set; }

        public List<Byte[]> Samples { get; set; }
    }
}
