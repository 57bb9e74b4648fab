/*
 * Talks to the backend over HTTP and turns its JSON replies into the app's shared state. Login
 * fills the User singleton, whose ID the matrix request puts in its URL and whose Authentication
 * header the later calls send, so Login has to succeed before the matrix, dealer, firmware and
 * report calls reach the right group. Each call builds its own HttpClient with caching disabled,
 * deserializes into a private response class and copies the fields into model objects.
 * Configurations go into the Matrix singleton, while dealers and firmwares go into this store's
 * own properties. The ReadSaved methods restore those two properties from previously serialized
 * JSON instead of the network.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

using Newtonsoft.Json;

using SolvoRo.Models;

namespace SolvoRo.Services {
    public class CloudDataStore {
        /// <summary>
        /// Read on every access, so a change to SOLVORO_BACKEND_URL takes effect on the next
        /// request; when the variable is unset a built-in address is used.
        /// </summary>
        static string BaseUrl => Environment.GetEnvironmentVariable("SOLVORO_BACKEND_URL") ?? "https://www.backend.example";

        /// <summary>
        /// Shape of the login reply. The JsonProperty attributes map the backend's apUsername,
        /// apPassword and idLogicalGroup keys onto these names, while Id and CID bind by their own
        /// names.
        /// </summary>
        private class LoginResponseData {
            public int Id { get; set; }

            public int CID { get; set; }

            [JsonProperty("apUsername")]
            public string AccessPointSSID { get; set; }

            [JsonProperty("apPassword")] 
            public string AccessPointPassword { get; set; }

            [JsonProperty("idLogicalGroup")]
            public int LogicalGroup { get; set; }
        }

        /// <summary>
        /// One entry of the app firmware list. The bin key carries the file as Base64 text, and
        /// cid, when present, ties the entry to one dealer.
        /// </summary>
        private class FirmwareResponseData {
            [JsonProperty("boardModel")]
            public int BoardID { get; set; }

            public int Revision { get; set; }
            /// <summary>
            /// Must be non-null for every entry. GetFirmwaresAsync compares it case-insensitively
            /// with M-TYPE to set IsBeta, and a null value makes that Equals call throw, which
            /// leaves Firmwares empty.
            /// </summary>
            public string Environment { get; set; }

            public string FileName { get; set; }
            [JsonProperty("cid")]
            public int? DealerId { get; set; }

            [JsonProperty("bin")]
            public string FileContent { get; set; }

            [JsonProperty("releaseNote")]
            public string ReleaseNotes { get; set; }
        }

        /// <summary>
        /// A named file inside a matrix entry; Content is Base64 text that GetMatrixAsync decodes.
        /// </summary>
        private class MatrixFileData {
            public string Name { get; set; }

            [JsonProperty("file")]
            public string Content { get; set; }
        }

        /// <summary>
        /// One matrix entry. Multiple, Subcode and SubcodeDescription together decide whether the
        /// configuration key gets a suffix.
        /// </summary>
        private class MatrixResponseData {
            public int Id { get; set; }

            public string Code { get; set; }
            public string Description { get; set; }

            public List<MatrixFileData> Files { get; set; }

            public bool? Multiple { get; set; }
            public int? Subcode { get; set; }
            public string SubcodeDescription { get; set; }
        }

        /// <summary>
        /// Only Name is used; GetDealersAsync flattens it into Dealer.Roles.
        /// </summary>
        private class DealerRoleDate {
            public int Id { get; set; }
            public string Name { get; set; }
        }

        private class DealersResponseData {
            public int Id { get; set; }

            public string Name { get; set; }

            public List<DealerRoleDate> Roles { get; set; }
        }

        /// <summary>
        /// Request body for a report upload, serialized with the lowercase keys given by
        /// JsonProperty, so idLogicalGroup carries the entry's DealerId.
        /// </summary>
        private class ReportUploadData {
            [JsonProperty("idLogicalGroup")]
            public int DealerId { get; set; }

            [JsonProperty("code")]
            public string Code { get; set; }

            [JsonProperty("serial")]
            public string SerialNumber { get; set; }

            /// <summary>
            /// Sent as a yyyy-MM-dd string built in UploadReportEntry.
            /// </summary>
            [JsonProperty("date")]
            public string Date { get; set; }

            [JsonProperty("filename")]
            public string FileName { get; set; }
            [JsonProperty("fileContent")]
            public string FileContent { get; set; }

            /// <summary>
            /// Non-nullable, so an entry without ParameterOF1 is sent as 0.
            /// </summary>
            [JsonProperty("of1")]
            public float ParameterOF1 { get; set; }
        }

        /// <summary>
        /// Created eagerly with the type; every caller shares this one instance and the Dealers and
        /// Firmwares it holds.
        /// </summary>
        private static CloudDataStore instance = new CloudDataStore();
        public static CloudDataStore Instance {
            get {
                return instance;
            }
        }

        /// <summary>
        /// Null until GetDealersAsync or a successful ReadSavedDealers assigns it. Both replace the
        /// collection instead of editing it, so a binding to the old instance does not see the new
        /// dealers.
        /// </summary>
        public ObservableCollection<Dealer> Dealers { get; private set; }

        /// <summary>
        /// Same lifecycle as Dealers; UpdateFirmwareViewModel checks it for null before searching
        /// for new firmware.
        /// </summary>
        public List<Firmware> Firmwares { get; private set; }

        /// <summary>
        /// Returns true only when the reply has a success status and parses to a non-null object. A
        /// failed status or an empty body returns false without touching User, and network or parse
        /// exceptions propagate to the caller.
        /// </summary>
        public async Task<bool> Login(string username, string password) {
            try {
                HttpClientHandler handler = new HttpClientHandler();

                // Passing true makes the client dispose the handler along with itself when the
                // using block ends.
                using (HttpClient client = new HttpClient(handler, true)) {
                    client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue() {
                        NoCache = true
                    };

                    // Both values are escaped for the query string, and a null username or
                    // password is sent as an empty value.
                    Uri uri = new Uri($"{BaseUrl}/api/v3/login?username={Uri.EscapeDataString(username ?? string.Empty)}&password={Uri.EscapeDataString(password ?? string.Empty)}");

                    HttpResponseMessage response = await client.GetAsync(uri);

                    if (response.IsSuccessStatusCode) {
                        string content = await response.Content.ReadAsStringAsync();

                        LoginResponseData data = JsonConvert.DeserializeObject<LoginResponseData>(content);

                        if (data != null) {
                            // update current user data
                            User.Instance.Username = username;
                            User.Instance.Password = password;
                            // ID comes from idLogicalGroup, not from the reply's Id, and
                            // GetMatrixAsync builds its URL from it.
                            User.Instance.ID = data.LogicalGroup;
                            User.Instance.CID = data.CID;
                            User.Instance.AccessPointSSID = data.AccessPointSSID;
                            User.Instance.AccessPointPassword = data.AccessPointPassword;
                            User.Instance.IsLogged = true;
                            
                            return true;
                        }
                    }
                }
            } catch (Exception e) {
                // Rethrows with the original stack, so the caller sees the same exception as from
                // an unguarded call.
                throw;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds Matrix.Instance.Configurations for the logged user's group. The dictionary is
        /// emptied first, so a failed request leaves it empty, and an exception leaves only the
        /// entries added before it, because the catch swallows everything.
        /// </summary>
        public async Task GetMatrixAsync() {
            Matrix.Instance.Configurations.Clear();

            try {
                HttpClientHandler handler = new HttpClientHandler();

                using (HttpClient client = new HttpClient(handler, true)) {
                    client.DefaultRequestHeaders.Authorization = User.Instance.Authentication;

                    client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue() {
                        NoCache = true
                    };

                    Uri uri = new Uri($"{BaseUrl}/api/matrix/{User.Instance.ID}");

                    HttpResponseMessage response = await client.GetAsync(uri);

                    if (response.IsSuccessStatusCode) {
                        string content = await response.Content.ReadAsStringAsync();

                        List<MatrixResponseData> data = JsonConvert.DeserializeObject<List<MatrixResponseData>>(content);

                        if (data != null) {
                            foreach (MatrixResponseData matrix in data) {
                                string code = matrix.Code;

                                // Takes the first .dis file as the display file and removes it
                                // from the list. A null Files list, or a file with a null Name,
                                // throws here and ends the whole loop.
                                MatrixFileData displayFileData = matrix.Files.FirstOrDefault(x => x.Name.EndsWith(".dis", StringComparison.InvariantCultureIgnoreCase));
                                if (displayFileData != null) {
                                    matrix.Files.Remove(displayFileData);
                                }

                                // The first .cta or .ctb file becomes the controller file.
                                // Removing it is what lets the identical search below find a
                                // second one.
                                MatrixFileData controllerFileData = matrix.Files.FirstOrDefault(x => x.Name.EndsWith(".cta", StringComparison.InvariantCultureIgnoreCase) || x.Name.EndsWith(".ctb", StringComparison.InvariantCultureIgnoreCase));
                                if (controllerFileData != null) {
                                    matrix.Files.Remove(controllerFileData);
                                }

                                // Example: the files a.dis, b.cta and c.ctb give display a.dis,
                                // controller b.cta and controller2 c.ctb. With only one controller
                                // file, this second result stays null.
                                MatrixFileData controller2FileData = matrix.Files.FirstOrDefault(x => x.Name.EndsWith(".cta", StringComparison.InvariantCultureIgnoreCase) || x.Name.EndsWith(".ctb", StringComparison.InvariantCultureIgnoreCase));
                                if (controller2FileData != null) {
                                    matrix.Files.Remove(controller2FileData);
                                }

                                // An entry is kept only when it has a non-blank code, and both the
                                // display file and the first controller file have a name and
                                // content. The second controller file is optional.
                                if (!string.IsNullOrWhiteSpace(code) && displayFileData != null && !string.IsNullOrWhiteSpace(displayFileData.Name) && !string.IsNullOrWhiteSpace(displayFileData.Content) && controllerFileData != null && !string.IsNullOrWhiteSpace(controllerFileData.Name) && !string.IsNullOrWhiteSpace(controllerFileData.Content)) {
                                    ConfigurationFile displayFile = null;
                                    ConfigurationFile controllerFile = null;
                                    ConfigurationFile controller2File = null;

                                    if (displayFileData != null) {
                                        try {
                                            // Content that is not valid Base64 does not drop the
                                            // entry. The display file and the first controller
                                            // file fall back to an empty-named file with null
                                            // bytes, while the second controller file falls back
                                            // to null.
                                            displayFile = new ConfigurationFile(displayFileData.Name, Convert.FromBase64String(displayFileData.Content));
                                        } catch {
                                            displayFile = new ConfigurationFile("", null);
                                        }
                                    }

                                    if (controllerFileData != null) {
                                        try {
                                            controllerFile = new ConfigurationFile(controllerFileData.Name, Convert.FromBase64String(controllerFileData.Content));
                                        } catch {
                                            controllerFile = new ConfigurationFile("", null);
                                        }
                                    }

                                    if (controller2FileData != null) {
                                        try {
                                            controller2File = new ConfigurationFile(controller2FileData.Name, Convert.FromBase64String(controller2FileData.Content));
                                        } catch {
                                            controller2File = null;
                                        }
                                    }

                                    string key = code;

                                    // The suffix applies only when Multiple is true, Subcode has a
                                    // value and the description is not blank. For example, code
                                    // A12 with description Left gives the key A12 - Left, which
                                    // lets several subcodes of one code coexist.
                                    if (matrix.Multiple.HasValue && matrix.Multiple.Value && matrix.Subcode.HasValue && !string.IsNullOrWhiteSpace(matrix.SubcodeDescription)) {
                                        key += $" - {matrix.SubcodeDescription}";
                                    }

                                    // Assignment through the indexer, so a later entry with the
                                    // same key overwrites an earlier one instead of throwing.
                                    Matrix.Instance.Configurations[key] = new Configuration(
                                        matrix.Code,
                                        matrix.Description,
                                        displayFile,
                                        controllerFile,
                                        controller2File,
                                        matrix.Multiple,
                                        matrix.Subcode,
                                        matrix.SubcodeDescription
                                    );
                                }
                            }
                        }
                    }
                }
            } catch (Exception) {

            }
        }

        /// <summary>
        /// Replaces Dealers with the deserialized list and reports success. Malformed JSON returns
        /// false and keeps the previous Dealers, while a JSON null sets Dealers to null and still
        /// returns true.
        /// </summary>
        public bool ReadSavedDealers(string dealers) {
            try {
                Dealers = JsonConvert.DeserializeObject<ObservableCollection<Dealer>>(dealers);

                return true;
            } catch (Exception e) {

            }

            return false;
        }

        /// <summary>
        /// The new empty collection is assigned before the request, so after any failure Dealers is
        /// empty rather than null or stale.
        /// </summary>
        public async Task GetDealersAsync() {
            Dealers = new ObservableCollection<Dealer>();

            try {
                HttpClientHandler handler = new HttpClientHandler();

                using (HttpClient client = new HttpClient(handler, true)) {
                    client.DefaultRequestHeaders.Authorization = User.Instance.Authentication;

                    client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue() {
                        NoCache = true
                    };

                    Uri uri = new Uri(BaseUrl + "/api/v2/dealers");

                    HttpResponseMessage response = await client.GetAsync(uri);

                    if (response.IsSuccessStatusCode) {
                        string content = await response.Content.ReadAsStringAsync();

                        List<DealersResponseData> data = JsonConvert.DeserializeObject<List<DealersResponseData>>(content);

                        if (data != null) {
                            foreach (DealersResponseData responseData in data) {
                                // Null and empty role lists both become an empty list, so
                                // Dealer.Roles is never null for dealers loaded here.
                                List<string> roles = responseData.Roles == null || responseData.Roles.Count == 0 ? new List<string>() : responseData.Roles.Select(x => x.Name).ToList();

                                Dealers.Add(new Dealer {
                                    Id = responseData.Id,
                                    Name = responseData.Name,
                                    Roles = roles
                                });
                            }
                        }
                    }
                }
            } catch (Exception e) {

            }
        }

        /// <summary>
        /// Same rules as ReadSavedDealers, applied to Firmwares.
        /// </summary>
        public bool ReadSavedFirmwares(string firmwares) {
            try {
                Firmwares = JsonConvert.DeserializeObject<List<Firmware>>(firmwares);

                return true;
            } catch (Exception e) {

            }

            return false;
        }

        public async Task GetFirmwaresAsync() {
            // Starts empty, so a failed fetch leaves an empty list. The list is replaced only once
            // the whole reply has mapped without error.
            Firmwares = new List<Firmware>();

            try {
                HttpClientHandler handler = new HttpClientHandler();

                using (HttpClient client = new HttpClient(handler, true)) {
                    client.DefaultRequestHeaders.Authorization = User.Instance.Authentication;

                    client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue() {
                        NoCache = true
                    };

                    Uri uri = new Uri(BaseUrl + "/api/v3/firmware/app");

                    HttpResponseMessage response = await client.GetAsync(uri);

                    if (response.IsSuccessStatusCode) {
                        string content = await response.Content.ReadAsStringAsync();

                        List<FirmwareResponseData> data = JsonConvert.DeserializeObject<List<FirmwareResponseData>>(content);

                        if (data != null) {
                            // FileContent stays Base64 text here; UpdateFirmwareViewModel decodes
                            // it just before sending.
                            Firmwares = data.Select(x => new Firmware {
                                BoardID = x.BoardID,
                                FileContent = x.FileContent,
                                FileName = x.FileName,
                                Revision = x.Revision,
                                DealerId = x.DealerId,
                                IsBeta = x.Environment.Equals("M-TYPE", StringComparison.InvariantCultureIgnoreCase),
                                ReleaseNotes = x.ReleaseNotes
                            }).ToList();
                        }
                    }
                }
            } catch (Exception e) {

            }
        }

        /// <summary>
        /// Posts one report and returns whether the server answered with a success status. Any
        /// exception, including one thrown while building the body, yields false.
        /// </summary>
        public bool UploadReportEntry(ReportEntry entry) {
            try {
                HttpClientHandler handler = new HttpClientHandler();

                using (HttpClient client = new HttpClient(handler, true)) {
                    client.DefaultRequestHeaders.Authorization = User.Instance.Authentication;

                    client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue() {
                        NoCache = true
                    };

                    // FileName and FileContent are filled only when the entry has a PDF; otherwise
                    // they are serialized as JSON null.
                    ReportUploadData data = new ReportUploadData {
                        DealerId = entry.DealerId,
                        Code = entry.Model,
                        SerialNumber = entry.SerialNumber,
                        Date = entry.Date.ToString("yyyy-MM-dd"),
                        FileName = entry.HasPDF ? entry.ChartFileName : null,
                        FileContent = entry.HasPDF ? entry.Base64ChartFileContent : null,
                        ParameterOF1 = entry.ParameterOF1.HasValue ? entry.ParameterOF1.Value : 0
                    };
                    
                    {
                        string content = JsonConvert.SerializeObject(data);

                        Uri uri = new Uri(BaseUrl + "/api/v2/report");

                        StringContent sc = new StringContent(content, Encoding.UTF8, "application/json");

                        // Blocks until the post completes, which keeps the method synchronous and
                        // lets it return its bool directly.
                        HttpResponseMessage response = client.PostAsync(uri, sc).Result;

                        return response.IsSuccessStatusCode;
                    }
                }
            } catch (Exception e) {

            }

            return false;
        }
    }
}
