using Newtonsoft.Json;
using System;
using System.Net.Http.Headers;
using System.Text;

namespace SolvoRo.Models
{
    /// <summary>
    /// Handler of the log state changes: logged in the cloud, or login skipped.
    /// </summary>
    public delegate void LogChangedEventHandler(bool logged, bool skipped);

    /// <summary>
    /// The user logged in the cloud (singleton).
    /// </summary>
    public class User
    {
        public static User Instance { get; } = new User();

        public int ID { get; set; }
        public int CID { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string AccessPointSSID { get; set; }
        public string AccessPointPassword { get; set; }

        public event LogChangedEventHandler LogChanged;

        private bool isLogged;

        /// <summary>
        /// Setting it to true notifies the login.
        /// </summary>
        [JsonIgnore]
        public bool IsLogged
        {
            get { return isLogged; }
            set
            {
                isLogged = value;
                if (value)
                    LogChanged?.Invoke(true, false);
            }
        }

        /// <summary>
        /// Credentials for the cloud calls.
        /// </summary>
        [JsonIgnore]
        public AuthenticationHeaderValue Authentication
        {
            get { return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(Username + ":" + Password))); }
        }

        /// <summary>
        /// Clears the log state and the credentials. It does not notify: App.ShowLoginPage calls it and would recurse.
        /// </summary>
        public void Logout()
        {
            isLogged = false;
            ID = 0;
            CID = 0;
            Username = null;
            Password = null;
            AccessPointSSID = null;
            AccessPointPassword = null;
        }

        /// <summary>
        /// Notifies that the login was skipped using the saved data.
        /// </summary>
        public void SendLoginSkipped()
        {
            LogChanged?.Invoke(false, true);
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Loads the user saved by Serialize.
        /// </summary>
        public bool ReadSavedUser(string json)
        {
            try
            {
                JsonConvert.PopulateObject(json, this);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
