/*
 * Sends JSON commands to a device over TCP and reads back JSON replies, with one public async
 * method per command, reached through the shared Instance singleton. Most commands run in the same
 * order. They wait on clientSemaphore, open the socket with ConnectToDevice, and serialize a
 * request that carries a random Id. They send it through SendAsync, read the reply with
 * ReceiveObjectAsync and check that the Id is echoed back. Then they close with
 * DisconnectFromDevice and release the semaphore in a finally block. Paged reads repeat that
 * exchange with a rising page index until the reply sets IsEnd, while WriteFile pushes content in
 * base64 chunks. Device error codes become user-facing text through DecodeError or ErrorCode
 * values through DecodeErrorToEnum, and an empty error string means success.
 */
using SolvoRo;
using SocketLite.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Linq;
using System.Text;
using SolvoRo.Models;

namespace SolvoRo.Communication
{
    /// <summary>
    /// Holds at most one TcpSocketClient at a time and funnels device traffic through
    /// clientSemaphore. A command opens the connection at its start and drops it at its end, so
    /// socket state normally does not carry over between public calls. The constructor is public,
    /// so instances other than Instance can exist; each has its own client and semaphore, but all
    /// share the static Id generator.
    /// </summary>
    public class TCPClient
    {
        #region Fields and properties

        /// <summary>
        /// Outcome of the last connection check. ConnectToDevice sets it from the socket state, and
        /// CheckDeviceConnection sets it to false when the Wi-Fi name does not match, then returns
        /// it. Its initial value is true, so it reads true before any check has run.
        /// </summary>
        private bool DeviceDetected { get; set; } = true;

        // Client for device communication
        TcpSocketClient client;

        // Semaphore used to make sure that only one request to the device is executed at any given time
        System.Threading.SemaphoreSlim clientSemaphore = new System.Threading.SemaphoreSlim(1, 1);

        // Singleton instance
        static TCPClient instance = new TCPClient();
        /// <summary>
        /// Returns the static instance created when the type is first used. Callers that share it
        /// also share its semaphore, and that shared semaphore is what stops their requests from
        /// interleaving on the one socket.
        /// </summary>
        public static TCPClient Instance { get => instance; }

        // Id generator used to create requests ids
        static Random randomGenerator = new Random();

        #endregion
        #region Constructors

        /// <summary>
        /// Creates the TCP client.
        /// </summary>
        public TCPClient()
        {

        }

        #endregion
        #region Private methods

        /// <summary>
        /// Sends a message to the device.
        /// </summary>
        /// <returns>The message async.</returns>
        private async Task<bool> SendAsync(string message)
        {
            // The JSON text goes out exactly as its UTF-8 bytes, with no length prefix or
            // terminator, so on the reply side ReceiveObjectAsync finds the end of a message only
            // by testing whether the collected text parses.
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(message);
            // Delegates to the byte overload, so the connection check and the exception handling
            // live in one place for every request.
            return await SendAsync(buffer);
        }

        /// <summary>
        /// Sends a message to the device.
        /// </summary>
        /// <returns>The message async.</returns>
        private async Task<bool> SendAsync(byte[] frame)
        {
            // Check if device is connected
            if (client == null || !client.IsConnected)
            {
                // Returning false instead of throwing lets each caller treat a missing or closed
                // socket like a failed write: it disconnects and reports a communication error.
                return false;
            }

            // Any exception from the write or the flush, such as one raised when the device has
            // closed the socket, is turned into false, so callers never see it.
            try
            {
                // Send message to device
                await client.WriteStream.WriteAsync(frame, 0, frame.Length);
                // The flush is awaited before true is returned, so callers start waiting for the
                // reply only after both the write and the flush have completed.
                await client.WriteStream.FlushAsync();
            }
            catch (System.Exception ex)
            {
                // The exception itself is dropped, and false is the only signal the caller gets.
                return false;
            }

            // True only means the bytes were handed to the stream without an exception. It says
            // nothing about whether the device understood or accepted the request; that is learned
            // only from the reply.
            return true;
        }

        /// <summary>
        /// Receives an object from the device
        /// </summary>
        /// <returns>The object async.</returns>
        private async Task<T> ReceiveObjectAsync<T>()
        {
            // Check if device is connected
            if (client == null || !client.IsConnected)
            {
                // For the reference-type response classes used by the callers, default(T) is null,
                // which is exactly what their resp == null checks look for.
                return default(T);
            }

            // Create json object
            string json = "";
            // oldJson keeps the last accumulated text that differed from the round before.
            // Comparing against it tells the loop whether the latest read added anything.
            string oldJson = json;
            // Counts consecutive rounds that added no data. The loop gives up after 30 of them,
            // and each round waits at least 100 ms, so a stalled reply is abandoned after no less
            // than about three seconds without progress.
            int sameJsonCount = 0;
            // One try covers the whole accumulation loop, so an exception in any round ends the
            // receive instead of reaching the command method.
            try
            {
                // The read helpers take a NetworkStream, so the client's read stream is cast to
                // that type before the loop starts.
                var stream = client.ReadStream as NetworkStream;
                // The loop runs until Tools.IsValidJson<T> accepts the accumulated text or 30 idle
                // rounds have passed. A reply larger than one read is assembled over several
                // rounds; for example, 20000 bytes might arrive as 8192, 8192 and 3616 bytes, and
                // the text becomes complete only after the third round.
                do
                {
                    // Each round appends what a single read returned. A read that returned zero
                    // bytes or threw adds an empty string, which leaves json unchanged and counts
                    // as an idle round.
                    json += await ReceiveStringAsync(stream);

                    // Detect if json didn't change for some time
                    if (json == oldJson)
                    {
                        // Reached when this round brought nothing new. Thirty such rounds in a row
                        // stop the loop even if the text is still incomplete.
                        sameJsonCount++;
                    }
                    else
                    {
                        // Any new data resets the counter, so a slow but steady reply is never cut
                        // off by the idle limit.
                        sameJsonCount = 0;
                        // Remembers the grown text so the next round compares against it rather
                        // than against the empty starting value.
                        oldJson = json;
                    }

                    // Needed for performance
                    await Task.Delay(100);
                }
                while (!Tools.IsValidJson<T>(json) && sameJsonCount < 30);
            }
            catch (System.Exception ex)
            {
                // An exception raised while collecting the reply ends the receive with default(T)
                // instead of propagating to the command method.
                return default(T);
            }

            // Check that json is valid
            if (!Tools.IsValidJson<T>(json))
            {
                // Reached when the loop stopped on the idle limit, so the collected text is still
                // incomplete or does not fit T. Callers see the same null they get for a socket
                // that is not connected.
                return default(T);
            }

            // Decode string into object
            try
            {
                // Newtonsoft turns the validated text into T; the reply type decides which JSON
                // fields are read and which are ignored.
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (System.Exception ex)
            {
                // A deserialization failure is also turned into default(T), so every kind of
                // failure reaches the caller as a null response.
                return default(T);
            }
        }

        /// <summary>
        /// Receives string from device.
        /// </summary>
        /// <returns>The string async.</returns>
        private async Task<string> ReceiveStringAsync(NetworkStream stream)
        {
            // Receive bytes from device
            byte[] buffer = await ReceiveAsync(stream);
            // A null buffer means the read threw. Returning an empty string lets
            // ReceiveObjectAsync treat that like a round that brought no data.
            if (buffer == null)
            {
                // Empty rather than null, so the caller's string concatenation keeps working.
                return "";
            }

            // Decode bytes in UTF8
            try
            {
                // Each read is decoded on its own, and ReceiveObjectAsync joins the decoded pieces
                // in arrival order.
                return Encoding.UTF8.GetString(buffer);
            }
            catch (System.Exception ex)
            {
                // Decoding errors also yield an empty string, which the caller counts as a round
                // without progress.
                return "";
            }
        }

        /// <summary>
        /// Receives bytes from the device.
        /// </summary>
        /// <returns>The async.</returns>
        private async Task<byte[]> ReceiveAsync(NetworkStream stream)
        {
            // Any exception from the read is caught below and reported as a null buffer instead of
            // being thrown.
            try
            {
                // Receive data from device
                var result = new List<byte>();
                var watch = System.Diagnostics.Stopwatch.StartNew();
                // At most 8192 bytes are taken per call; ReceiveObjectAsync loops to collect
                // replies longer than that.
                byte[] buffer = new byte[8192];
                // On a NetworkStream, ReadAsync waits until at least one byte is available or the
                // connection ends. A result of zero means the device has closed its side.
                int count = await stream.ReadAsync(buffer, 0, buffer.Length);
                // A zero-byte read skips the copy and leaves result empty, so an empty array
                // rather than null is returned.
                if (count > 0)
                {
                    // Trims the buffer to the bytes actually read so no stale zero bytes are
                    // copied. For example, a 300-byte read shrinks the array from 8192 to 300
                    // elements.
                    if (count < buffer.Length)
                    {
                        Array.Resize(ref buffer, count);
                    }
                    // A full 8192-byte read skips the resize and copies the whole buffer.
                    result.AddRange(buffer);
                }
                watch.Stop();
                // A fresh array is returned, so the 8192-byte read buffer is not shared with the
                // caller.
                return result.ToArray();
            }
            catch (System.Exception ex)
            {
                // Null signals that the read threw, and ReceiveStringAsync maps it to an empty
                // string.
                return null;
            }
        }

        /// <summary>
        /// Connects to the device.
        /// </summary>
        /// <returns>The to device.</returns>
        private async Task<bool> ConnectToDevice()
        {
            // Connect to device
            try
            {
                var watch = System.Diagnostics.Stopwatch.StartNew();
                // An open client is reused; otherwise a new TcpSocketClient replaces whatever is
                // stored. DisconnectFromDevice clears the field at the end of a command, so a
                // command usually starts by creating a new client here.
                if (client == null || !client.IsConnected)
                {
                    client = new TcpSocketClient();
                    // Host and port come from the SOLVORO_DEVICE_HOST and SOLVORO_DEVICE_PORT
                    // environment variables. When either is unset, a fixed built-in default is
                    // used for it, and the port is passed as a string.
                    await client.ConnectAsync(Environment.GetEnvironmentVariable("SOLVORO_DEVICE_HOST") ?? "192.168.2.1", Environment.GetEnvironmentVariable("SOLVORO_DEVICE_PORT") ?? "10000", false);
                }
                // The connection counts as detected only when the socket reports connected and
                // both streams exist, because SendAsync and ReceiveObjectAsync use those streams
                // directly.
                DeviceDetected = client != null && client.IsConnected && client.ReadStream != null && client.WriteStream != null;
                watch.Stop();
                // The same value is stored in DeviceDetected and returned, so
                // CheckDeviceConnection can read it after its finally block.
                return DeviceDetected;
            }
            catch (System.Exception ex)
            {
                // Dropping the client after a failed connect means the next attempt builds a new
                // one instead of reusing a socket in an unknown state.
                client = null;
                // Keeps DeviceDetected in step with the failure, so CheckDeviceConnection reports
                // false when the connect throws.
                DeviceDetected = false;
                return false;
            }
            
        }

        /// <summary>
        /// Disconnects from device.
        /// </summary>
        private void DisconnectFromDevice()
        {
            // Disconnect is called only on an open client; a closed or missing one is simply
            // forgotten.
            if (client != null && client.IsConnected)
            {
                client.Disconnect();
            }
            // Clearing the field forces the next ConnectToDevice to create a new TcpSocketClient,
            // so each command normally runs on its own connection.
            client = null;
        }

        /// <summary>
        /// Check if phone is connected to a potential FLEX system Wifi network
        /// </summary>
        /// <returns>Bool indicating if phone is connected to a FLEX Wifi network</returns>
        public bool ConnectedToPotentialFlexWifi()
        {
            // Does not take the semaphore or touch the socket, so it can run while another command
            // holds the connection.
            try
            {
                // The Wi-Fi lookup goes through the Xamarin.Forms DependencyService, so it needs a
                // platform implementation of IWifiInfoGetter to be registered; without one the
                // answer is false.
                var wifiInfoGetter = Xamarin.Forms.DependencyService.Get<IWifiInfoGetter>();
                if (wifiInfoGetter == null)
                    return false;

                // Only the current SSID is examined. It must be non-blank and contain FLEX_AP
                // according to Tools.Contains with an invariant, case-ignoring comparison.
                string ssid = wifiInfoGetter.GetSSID();
                if (!string.IsNullOrWhiteSpace(ssid)
                && Tools.Contains(ssid, "FLEX_AP", StringComparison.InvariantCultureIgnoreCase))
                    return true;

                return false;
            }
            catch (System.Exception ex)
            {
                // A platform error while reading the SSID yields false instead of an exception.
                return false;
            }
        }

        /// <summary>
        /// Check if FLEX device is available
        /// </summary>
        /// <returns>Success</returns>
        public async Task<bool> CheckDeviceConnection()
        {
            try
            {
                // Holds the semaphore so this probe connection cannot overlap a command that is
                // using the socket.
                await clientSemaphore.WaitAsync();

                var wifiInfoGetter = Xamarin.Forms.DependencyService.Get<IWifiInfoGetter>();
                // When no Wi-Fi helper is registered, the SSID check is skipped entirely and the
                // method goes straight to a TCP connection attempt.
                if (wifiInfoGetter != null)
                {
                    string ssid = wifiInfoGetter.GetSSID();
                    if (string.IsNullOrWhiteSpace(ssid)
                    || !Tools.Contains(ssid, "FLEX_AP", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A network name that does not match fails the check without any
                        // connection attempt. The finally block still runs DisconnectFromDevice
                        // and releases the semaphore.
                        DeviceDetected = false;
                        return false;
                    }
                }

                // Set before connecting; ConnectToDevice then overwrites it with the real outcome,
                // including false when the connect throws.
                DeviceDetected = true;
                // The returned bool is not needed here because ConnectToDevice already stored it
                // in DeviceDetected, and DeviceDetected is what this method returns.
                await ConnectToDevice();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // The probe connection is always closed, even on success, so a later command opens
                // its own connection.
                DisconnectFromDevice();
                clientSemaphore.Release();
            }
            // Read after the finally block, so it holds the last value written inside the try,
            // whichever path was taken.
            return DeviceDetected;
        }

        /// <summary>
        /// Gets the device info.
        /// </summary>
        /// <returns>The device info.</returns>
        public async Task<DeviceInfoResponse> GetDeviceInfo()
        {
            // Returned as it stands on failure, so callers get an empty response, or one holding
            // the pages collected before the error, but never null.
            DeviceInfoResponse result = new DeviceInfoResponse();
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    // A failed connection returns the empty response with Data and Boards still
                    // unset.
                    return result;
                }

                bool isDone = false;
                // The post-increment in the request below makes the first request ask for page 0,
                // then 1, 2 and so on.
                int pageIndex = 0;
                // Loop until we received all pages
                while (!isDone)
                {
                    try
                    {
                        // Create device info request
                        PagedRequest req = new PagedRequest()
                        {
                            Request = "info_read",
                            Id = randomGenerator.Next(),
                            Page = pageIndex++
                        };

                        // Serialize parameters into json
                        string sendContent = JsonConvert.SerializeObject(req);

                        // Send request
                        if (!await this.SendAsync(sendContent))
                        {
                            // Disconnect
                            DisconnectFromDevice();

                            // Return error
                            return result;
                        }

                        // Receive object from device
                        DeviceInfoResponse resp = await this.ReceiveObjectAsync<DeviceInfoResponse>();
                        // A reply is accepted only if it echoes both the random Id and the page
                        // just requested. A reply to an earlier request or for another page stops
                        // the read with whatever has been gathered so far.
                        if (resp == null || resp.Id != req.Id || resp.Page != req.Page)
                        {
                            // Disconnect
                            DisconnectFromDevice();

                            // Return error
                            return result;
                        }

                        // Generate final result
                        if (result.Data == null)
                        {
                            // The lists are created on the first accepted page, so they stay null
                            // when no page arrived.
                            result.Data = new List<DeviceInfoData>();
                        }
                        if (result.Boards == null)
                        {
                            result.Boards = new List<List<DeviceInfoData>>();
                        }
                        // AddRange throws if resp.Data or resp.Boards is null. That lands in the
                        // catch below, which returns the pages gathered before this one.
                        result.Data.AddRange(resp.Data);
                        result.Boards.AddRange(resp.Boards);
                        // The device's IsEnd flag on each page is the only normal way out of the
                        // loop; every other exit is an early return.
                        isDone = resp.IsEnd;
                    }
                    catch (Exception ex)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return result;
                    }
                }

                // Disconnect
                DisconnectFromDevice();
            }
            finally
            {
                clientSemaphore.Release();
            }

            // Return result
            return result;
        }

        /// <summary>
        /// Gets the realtime values.
        /// </summary>
        /// <returns>The realtime values.</returns>
        public async Task<RealtimeDataResponse> GetRealtimeValues(int boardAddress = 1)
        {
            // Unlike GetDeviceInfo, every failure path in this method returns null instead of a
            // partial result, so callers must check for null.
            RealtimeDataResponse result = new RealtimeDataResponse();
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    // A failed connection also yields null here, not the empty result created
                    // above.
                    return null;
                }

                bool isDone = false;
                int pageIndex = 0;
                // Loop until we received all pages
                while (!isDone)
                {
                    try
                    {
                        // Create realtime request
                        RealtimeRequest req = new RealtimeRequest()
                        {
                            Request = "realtime_read",
                            Id = randomGenerator.Next(),
                            Page = pageIndex++,
                            BoardAddress = boardAddress
                        };

                        // Serialize parameters into json
                        string sendContent = JsonConvert.SerializeObject(req);

                        // Send request
                        if (!await this.SendAsync(sendContent))
                        {
                            // Disconnect
                            DisconnectFromDevice();

                            // Return error
                            return null;
                        }

                        // Receive object from device
                        RealtimeDataResponse resp = await this.ReceiveObjectAsync<RealtimeDataResponse>();
                        // Only the Id and the page are compared. The board address is sent with
                        // the request but not checked in the reply.
                        if (resp == null || resp.Id != req.Id || resp.Page != req.Page)
                        {
                            // Disconnect
                            DisconnectFromDevice();

                            // Return error
                            return null;
                        }

                        // Generate final result
                        if (result.Data == null)
                        {
                            // Data is created on the first accepted page. A later failure still
                            // discards it, because the error paths return null.
                            result.Data = new List<RealtimeData>();
                        }
                        // A page without Data makes AddRange throw. The catch then returns null,
                        // and earlier pages are lost.
                        result.Data.AddRange(resp.Data);
                        // The loop continues with the next page index until the device marks a
                        // page as the last.
                        isDone = resp.IsEnd;
                    }
                    catch (Exception ex)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return null
                        return null;
                    }
                }

                // Disconnect
                DisconnectFromDevice();
            }
            finally
            {
                clientSemaphore.Release();
            }

            // Return result
            return result;
        }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <returns>The parameters.</returns>
        public async Task<ParametersDataResponse> GetParameters(int boardAddress = 1)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // Every failure returns this partly filled result, not null. Parameters stays null if
            // no page was accepted.
            ParametersDataResponse result = new ParametersDataResponse();
            try
            {
                var watchSemaphore = System.Diagnostics.Stopwatch.StartNew();
                await clientSemaphore.WaitAsync();
                watchSemaphore.Stop();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    // A failed connection returns the empty result, so callers cannot tell it
                    // apart from a device that has no parameters except by checking for null
                    // Parameters.
                    return result;
                }



                bool isDone = false;
                // Page numbers start at 0 and rise by one per request through the post-increment
                // below.
                int pageIndex = 0;
                // Loop until we received all pages
                while (!isDone)
                {
                    try
                    {
                        var watchSend = System.Diagnostics.Stopwatch.StartNew();
                        // Create parameters request
                        ReadParametersRequest req = new ReadParametersRequest()
                        {
                            Request = "params_read",
                            Id = randomGenerator.Next(),
                            Page = pageIndex++,
                            BoardAddress = boardAddress
                        };

                        // Serialize parameters into json
                        string sendContent = JsonConvert.SerializeObject(req);

                        // Send request
                        if (!await this.SendAsync(sendContent))
                        {
                            // Disconnect
                            DisconnectFromDevice();

                            // Return error
                            return result;
                        }
                        watchSend.Stop();

                        var watchReceive = System.Diagnostics.Stopwatch.StartNew();
                        // Receive object from device
                        ParametersDataResponse resp = await this.ReceiveObjectAsync<ParametersDataResponse>();
                        // This check also requires the board address to be echoed, so a reply
                        // carrying a different board address ends the read.
                        if (resp == null || resp.Id != req.Id || resp.Page != req.Page || resp.BoardAddress != req.BoardAddress)
                        {
                            // Disconnect
                            DisconnectFromDevice();

                            // Return error
                            return result;
                        }

                        // Generate final result
                        if (result.Parameters == null)
                        {
                            result.Parameters = new List<ParameterData>();
                        }
                        // A page without a Parameters list makes AddRange throw. The catch returns
                        // what was gathered from earlier pages.
                        result.Parameters.AddRange(resp.Parameters);
                        // IsEnd from the device is the only normal loop exit; every error leaves
                        // through a return.
                        isDone = resp.IsEnd;
                        watchReceive.Stop();
                    }
                    catch (Exception ex)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return error
                        return result;
                    }
                }

                // Disconnect
                DisconnectFromDevice();
            }
            finally
            {
                clientSemaphore.Release();
            }

            watch.Stop();



            // Return result
            return result;
        }

        /// <summary>
        /// Gets the display parameters.
        /// </summary>
        /// <returns>The display parameters.</returns>
        public async Task<DisplayParametersDataResponse> GetDisplayParameters()
        {
            // Failures return this result as it stands, with Parameters left null if no page was
            // accepted.
            DisplayParametersDataResponse result = new DisplayParametersDataResponse();
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    return result;
                }

                bool isDone = false;
                int pageIndex = 0;
                // Loop until we received all pages
                while (!isDone)
                {
                    // Display parameters are read with the same params_read request as
                    // GetParameters, but with board address 0 fixed in place of a caller-chosen
                    // board.
                    try
                    {
                        // Create parameters request
                        ReadParametersRequest req = new ReadParametersRequest()
                        {
                            Request = "params_read",
                            Id = randomGenerator.Next(),
                            Page = pageIndex++,
                            BoardAddress = 0
                        };

                        // Serialize parameters into json
                        string sendContent = JsonConvert.SerializeObject(req);

                        // Send request
                        if (!await this.SendAsync(sendContent))
                        {
                            // Disconnect
                            DisconnectFromDevice();

                            // Return error
                            return result;
                        }

                        // Receive object from device
                        DisplayParametersDataResponse resp = await this.ReceiveObjectAsync<DisplayParametersDataResponse>();
                        // The reply must echo board address 0 as well as the Id and page, so a
                        // reply for another board stops the read.
                        if (resp == null || resp.Id != req.Id || resp.Page != req.Page || resp.BoardAddress != req.BoardAddress)
                        {
                            // Disconnect
                            DisconnectFromDevice();

                            // Return error
                            return result;
                        }

                        // Generate final result
                        if (result.Parameters == null)
                        {
                            result.Parameters = new List<DisplayParameterData>();
                        }
                        // Pages are appended in the order received, and that order follows the
                        // page indexes because each reply must match its request's page.
                        result.Parameters.AddRange(resp.Parameters);
                        isDone = resp.IsEnd;
                    }
                    catch (Exception ex)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return error
                        return result;
                    }
                }

                // Disconnect
                DisconnectFromDevice();
            }
            finally
            {
                clientSemaphore.Release();
            }

            // Return result
            return result;
        }

        /// <summary>
        /// Sets the parameter.
        /// </summary>
        /// <returns>The parameter.</returns>
        /// <param name="name">Name.</param>
        /// <param name="value">Value.</param>
        /// <param name="boardAddress">Board address.</param>
        public async Task<string> SetParameter(string name, float value, int boardAddress = 1)
        {
            // The outer try only guarantees that the semaphore is released. The inner try turns
            // exceptions into a communication-error message.
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    // Transport problems are reported with one fixed message, distinct from the
                    // texts DecodeError produces for device error codes.
                    return "Device communication error";
                }

                try
                {
                    // Create parameters request
                    SetParameterRequest req = new SetParameterRequest()
                    {
                        Request = "params_write",
                        Id = randomGenerator.Next(),
                        BoardAddress = boardAddress,
                        Parameters = new List<SetParameterData>()
                        {
                            new SetParameterData()
                            {
                                // Exactly one name-value pair is sent, with value as a float in
                                // the JSON, addressed to the given board (1 by default).
                                Name = name,
                                Value = value
                            }
                        }
                    };

                    // Serialize parameters into json
                    string sendContent = JsonConvert.SerializeObject(req);

                    // Send request
                    if (!await this.SendAsync(sendContent))
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return error
                        return "Device communication error";
                    }

                    // Receive object from device
                    SetParametersResponse resp = await this.ReceiveObjectAsync<SetParametersResponse>();
                    // Only the Id is compared, since a single-shot write has no page. An empty
                    // string returned below means the device reported success or an unrecognised
                    // code.
                    if (resp == null || resp.Id != req.Id)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return error
                        return "Device communication error";
                    }

                    // Disconnect
                    DisconnectFromDevice();

                    // Return error if any
                    return DecodeError(resp.Error);
                }
                catch (Exception ex)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return error
                    return "Device communication error";
                }
            }
            finally
            {
                clientSemaphore.Release();
            }
        }

        /// <summary>
        /// Sets the display parameter.
        /// </summary>
        /// <returns>The display parameter.</returns>
        /// <param name="name">Name.</param>
        /// <param name="value">Value.</param>
        public async Task<string> SetDisplayParameter(string name, string value)
        {
            // Same flow as SetParameter, but the value is text and the request carries no board
            // address.
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    return "Device communication error";
                }

                try
                {
                    // Create parameters request
                    SetDisplayParameterRequest req = new SetDisplayParameterRequest()
                    {
                        Request = "params_write",
                        Id = randomGenerator.Next(),
                        Parameters = new List<SetDisplayParameterData>()
                        {
                            new SetDisplayParameterData()
                            {
                                // One pair is sent, and Newtonsoft writes the value as a quoted
                                // JSON string.
                                Name = name,
                                Value = value
                            }
                        }
                    };

                    // Serialize parameters into json
                    string sendContent = JsonConvert.SerializeObject(req);

                    // Send request
                    if (!await this.SendAsync(sendContent))
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return error
                        return "Device communication error";
                    }

                    // Receive object from device
                    SetParametersResponse resp = await this.ReceiveObjectAsync<SetParametersResponse>();
                    // The reply is read as the same SetParametersResponse used for numeric
                    // parameter writes, and only its Id and Error are used.
                    if (resp == null || resp.Id != req.Id)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return error
                        return "Device communication error";
                    }

                    // Disconnect
                    DisconnectFromDevice();

                    // Return error if any
                    return DecodeError(resp.Error);
                }
                catch (Exception ex)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return error
                    return "Device communication error";
                }
            }
            finally
            {
                clientSemaphore.Release();
            }
        }

        /// <summary>
        /// Sets the display parameter.
        /// </summary>
        /// <returns>The display parameter.</returns>
        /// <param name="name">Name.</param>
        /// <param name="value">Value.</param>
        public async Task<string> SetDisplayParameter(string name, int value)
        {
            // Same request as the string overload, but with an integer Value, so the JSON carries
            // a number instead of quoted text.
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    return "Device communication error";
                }

                try
                {
                    // Create parameters request
                    SetDisplayParameterIntRequest req = new SetDisplayParameterIntRequest()
                    {
                        Request = "params_write",
                        Id = randomGenerator.Next(),
                        Parameters = new List<SetDisplayParameterIntData>()
                        {
                            new SetDisplayParameterIntData()
                            {
                                // Built with the Int request and data types, which is what makes
                                // the serialized value numeric.
                                Name = name,
                                Value = value
                            }
                        }
                    };

                    // Serialize parameters into json
                    string sendContent = JsonConvert.SerializeObject(req);

                    // Send request
                    if (!await this.SendAsync(sendContent))
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return error
                        return "Device communication error";
                    }

                    // Receive object from device
                    SetParametersResponse resp = await this.ReceiveObjectAsync<SetParametersResponse>();
                    // The device answers a single write with one Id-matched reply; its Error
                    // decides the returned text.
                    if (resp == null || resp.Id != req.Id)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return error
                        return "Device communication error";
                    }

                    // Disconnect
                    DisconnectFromDevice();

                    // Return error if any
                    return DecodeError(resp.Error);
                }
                catch (Exception ex)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return error
                    return "Device communication error";
                }
            }
            finally
            {
                clientSemaphore.Release();
            }
        }

        /// <summary>
        /// Sets the display parameters.
        /// </summary>
        /// <returns>The display parameters.</returns>
        /// <param name="parameters">Parameters.</param>
        public async Task<string> SetDisplayParameters(List<(string name, string value)> parameters)
        {
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    return "Device communication error";
                }

                // A null parameters list makes Select throw inside this try, and it is reported as
                // a communication error. An empty list sends a write with no entries.
                try
                {
                    // Create parameters request
                    List<SetDisplayParameterData> dataParameters = parameters.Select(x => new SetDisplayParameterData()
                    {
                        Name = x.name,
                        Value = x.value
                    }).ToList();
                    // All pairs travel in one params_write request, so the device answers once for
                    // the whole batch, and one error code covers every entry.
                    SetDisplayParameterRequest req = new SetDisplayParameterRequest()
                    {
                        Request = "params_write",
                        Id = randomGenerator.Next(),
                        Parameters = dataParameters
                    };

                    // Serialize parameters into json
                    string sendContent = JsonConvert.SerializeObject(req);

                    // Send request
                    if (!await this.SendAsync(sendContent))
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return error
                        return "Device communication error";
                    }

                    // Receive object from device
                    SetParametersResponse resp = await this.ReceiveObjectAsync<SetParametersResponse>();
                    // Only the Id of the single reply is checked; no per-entry results are read.
                    if (resp == null || resp.Id != req.Id)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return error
                        return "Device communication error";
                    }

                    // Disconnect
                    DisconnectFromDevice();

                    // Return error if any
                    return DecodeError(resp.Error);
                }
                catch (Exception ex)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return error
                    return "Device communication error";
                }
            }
            finally
            {
                clientSemaphore.Release();
            }
        }

        /// <summary>
        /// Configures the access point.
        /// </summary>
        /// <returns>The access point.</returns>
        /// <param name="password">Password.</param>
        /// <param name="name">Name.</param>
        public async Task<string> ConfigureAccessPoint(string password, string name)
        {
            // Note the parameter order: password comes first and name second, and name is what
            // goes into the SSID field of the request.
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    return "Device communication error";
                }

                // Exceptions from building, sending or receiving are caught here and reported as a
                // communication error after disconnecting.
                try
                {
                    // Create parameters request
                    ConfigureAccessPointRequest req = new ConfigureAccessPointRequest()
                    {
                        Request = "configure_access_point",
                        Id = randomGenerator.Next(),
                        Data = new ConfigureAccessPointRequestData()
                        {
                            SSID = name,
                            Password = password
                        }
                    };

                    // Serialize parameters into json
                    string sendContent = JsonConvert.SerializeObject(req);

                    // Send request
                    if (!await this.SendAsync(sendContent))
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return error
                        return "Device communication error";
                    }

                    // Receive object from device
                    ConfigureAccessPointResponse resp = await this.ReceiveObjectAsync<ConfigureAccessPointResponse>();
                    // The reply's Error is decoded below; an empty string means the access point
                    // settings were accepted or the code was unrecognised.
                    if (resp == null || resp.Id != req.Id)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return error
                        return "Device communication error";
                    }

                    // Disconnect
                    DisconnectFromDevice();

                    // Return error if any
                    return DecodeError(resp.Error);
                }
                catch (Exception ex)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return error
                    return "Device communication error";
                }
            }
            finally
            {
                clientSemaphore.Release();
            }
        }

        /// <summary>
        /// Gets the log days.
        /// </summary>
        /// <returns>The log days.</returns>
        public async Task<List<DateTime>> GetLogDays()
        {
            // Create result
            List<DateTime> result = new List<DateTime>();
            // The outer try has no catch, so an exception outside the guarded calls reaches the
            // caller after the semaphore is released.
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    // A failed connection returns the empty list, the same value as a device that
                    // has no logged days.
                    return result;
                }

                // Create request
                BaseRequest req = new BaseRequest()
                {
                    Request = "log_read_days",
                    Id = randomGenerator.Next()
                };

                // Serialize parameters into json
                string sendContent = JsonConvert.SerializeObject(req);

                // Send request
                if (!await this.SendAsync(sendContent))
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return result;
                }

                // Receive object from device
                ReadLogDaysResponse resp = await this.ReceiveObjectAsync<ReadLogDaysResponse>();
                // A reply without a Days list is treated like a failed reply and yields the empty
                // list.
                if (resp == null || resp.Id != req.Id || resp.Days == null)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return result;
                }

                // Convert log file names into log dates
                foreach (ReadLogDayData item in resp.Days)
                {
                    // Each bad entry is skipped on its own. A name shorter than eight characters
                    // makes Substring throw, and an impossible date such as month 13 makes the
                    // DateTime constructor throw; both are caught here.
                    try
                    {
                        // The first eight characters are read as a compact stamp: four for the
                        // year, then two for the month and two for the day. Anything after them is
                        // ignored.
                        string year = item.Day.Substring(0, 4);
                        string month = item.Day.Substring(4, 2);
                        string day = item.Day.Substring(6, 2);
                        int nYear, nMonth, nDay;
                        // Entries whose pieces do not parse as integers are skipped without an
                        // exception.
                        if (int.TryParse(year, out nYear)
                        && int.TryParse(month, out nMonth)
                        && int.TryParse(day, out nDay))
                        {
                            // Dates are added in the order the device listed them; no sorting or
                            // duplicate removal is done.
                            result.Add(new DateTime(nYear, nMonth, nDay));
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }

                // Disconnect
                DisconnectFromDevice();
            }
            finally
            {
                clientSemaphore.Release();
            }
            // Return result
            return result;
        }

        /// <summary>
        /// Clears the logs.
        /// </summary>
        /// <returns>The logs.</returns>
        public async Task<string> ClearLogs()
        {
            // Sends a bare log_delete request with no arguments and reports the device's answer
            // through DecodeError.
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    return "Device communication error";
                }

                try
                {
                    // Create request
                    BaseRequest req = new BaseRequest()
                    {
                        Request = "log_delete",
                        Id = randomGenerator.Next()
                    };

                    // Serialize parameters into json
                    string sendContent = JsonConvert.SerializeObject(req);

                    // Send request
                    if (!await this.SendAsync(sendContent))
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return error
                        return "Device communication error";
                    }

                    // Receive object from device
                    ClearLogsResponse resp = await this.ReceiveObjectAsync<ClearLogsResponse>();
                    // An Id mismatch is reported as a communication error even if the device did
                    // delete the logs.
                    if (resp == null || resp.Id != req.Id)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return error
                        return "Device communication error";
                    }

                    // Disconnect
                    DisconnectFromDevice();

                    // Return error if any
                    return DecodeError(resp.Error);
                }
                catch (Exception ex)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return error
                    return "Device communication error";
                }
            }
            finally
            {
                clientSemaphore.Release();
            }
        }

        /// <summary>
        /// Clears the events.
        /// </summary>
        /// <returns>The events.</returns>
        public async Task<string> ClearEvents(int boardAddress = 1)
        {
            // Unlike ClearLogs, this request carries a board address, which defaults to 1.
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    return "Device communication error";
                }

                try
                {
                    // Create request
                    ClearEventsRequest req = new ClearEventsRequest()
                    {
                        Request = "clear_events_queue",
                        Id = randomGenerator.Next(),
                        BoardAddress = boardAddress
                    };

                    // Serialize parameters into json
                    string sendContent = JsonConvert.SerializeObject(req);

                    // Send request
                    if (!await this.SendAsync(sendContent))
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return error
                        return "Device communication error";
                    }

                    // Receive object from device
                    ClearEventsResponse resp = await this.ReceiveObjectAsync<ClearEventsResponse>();
                    // Only the Id is compared; the board address in the reply is not checked.
                    if (resp == null || resp.Id != req.Id)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return error
                        return "Device communication error";
                    }

                    // Disconnect
                    DisconnectFromDevice();

                    // Return error if any
                    return DecodeError(resp.Error);
                }
                catch (Exception ex)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return error
                    return "Device communication error";
                }
            }
            finally
            {
                clientSemaphore.Release();
            }
        }

        /// <summary>
        /// Reads the file.
        /// </summary>
        /// <returns>The file.</returns>
        /// <param name="filename">Filename.</param>
        public async Task<string> ReadFile(string filename)
        {
            // Any failure, even after some chunks have arrived, returns an empty string, so
            // callers cannot tell an empty file from a failed read.
            string result = "";
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    return result;
                }

                // offset is the byte position the device should read from next. It grows by the
                // number of decoded bytes in each accepted chunk.
                int offset = 0;
                bool isDone = false;
                // Raw bytes are collected across all chunks and decoded to text only once, after
                // the last chunk.
                List<byte> resultBytes = new List<byte>();
                // Loop until we received all pages
                while (!isDone)
                {
                    try
                    {
                        // Create request
                        ReadFileRequest req = new ReadFileRequest()
                        {
                            Request = "file_read",
                            Id = randomGenerator.Next(),
                            Data = new ReadFileData()
                            {
                                Name = filename,
                                Type = 0,
                                Offset = offset
                            }
                        };

                        // Serialize parameters into json
                        string sendContent = JsonConvert.SerializeObject(req);

                        // Send request
                        if (!await this.SendAsync(sendContent))
                        {
                            // Disconnect
                            DisconnectFromDevice();

                            // Return result
                            return "";
                        }

                        // Receive object from device
                        ReadFileResponse resp = await this.ReceiveObjectAsync<ReadFileResponse>();
                        // The reply must echo the Id, name, offset and type, so a chunk for
                        // another file or position is never appended.
                        if (resp == null || resp.Id != req.Id || resp.Data == null
                            || resp.Data.Name != req.Data.Name
                            || resp.Data.Offset != req.Data.Offset
                            || resp.Data.Type != req.Data.Type)
                        {
                            // Disconnect
                            DisconnectFromDevice();

                            // Return result
                            return "";
                        }

                        // Get data from base64
                        byte[] contentBytes = Convert.FromBase64String(resp.Data.Chunk);
                        // Malformed base64 or a null Chunk makes the decode above throw, and that
                        // is handled by the catch below.
                        if (contentBytes == null)
                        {
                            // Disconnect
                            DisconnectFromDevice();

                            // Return result
                            return "";
                        }

                        // Collect the bytes: a character may span two chunks
                        resultBytes.AddRange(contentBytes);
                        // For example, chunks that decode to 3000 and 1200 bytes make the next
                        // requests ask for offset 3000 and then 4200.
                        offset += contentBytes.Length;
                        // IsEnd from the device ends the loop, and the device alone decides how
                        // many chunks a file takes.
                        isDone = resp.IsEnd;
                    }
                    catch (Exception ex)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return "";
                    }
                }

                // Generate final result
                result = System.Text.Encoding.UTF8.GetString(resultBytes.ToArray());

                // Disconnect
                DisconnectFromDevice();
            }
            finally
            {
                clientSemaphore.Release();
            }

            // Return result
            return result;
        }

        /// <summary>
        /// Writes the file.
        /// </summary>
        /// <returns>The file.</returns>
        /// <param name="filename">Filename.</param>
        public async Task<string> WriteFile(byte[] content, string fileName, bool isConfigurationFile, bool isFirmwareFile, System.Action<double> progress, int transactionsDelay)
        {
            // Stays empty on success. Every failure returns early with an error text, so an empty
            // string means the device accepted every chunk.
            string result = "";
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    // A failed connection returns before any progress is reported.
                    return "Device communication error";
                }

                int offset = 0;
                int contentLength = content.Length;
                // Sent as End with each chunk. It stays 0 until the chunk that reaches the end of
                // the content, which is sent with 1.
                int lastPage = 0;
                // Number of 4096-byte chunks, rounded up: 10000 bytes give (10000 + 4095) / 4096 =
                // 3 chunks, of 4096, 4096 and 1808 bytes.
                int totalFramesCount = (contentLength + 4095) / 4096;
                // Each accepted chunk advances progress by this share. With 3 chunks the values
                // reported are 0, then about 0.33, 0.67 and 1.
                double increment = 1d / totalFramesCount;
                // For empty content the loop never runs: progress is reported once as 0, and an
                // empty string is returned without sending a chunk.
                double currentProgress = 0;
                // Call progress
                progress?.Invoke(currentProgress);
                // Loop until we upload entire content
                while (offset < contentLength)
                {
                    // The request name is chosen for each chunk: firmware wins over configuration,
                    // and when neither flag is set a plain file_write is sent.
                    try
                    {
                        // Calculate size of the chunk to send
                        int chunkSize = 4096;
                        // The chunk that reaches or passes the end is shortened and flagged as
                        // last. With 8192 bytes, the chunk at offset 4096 meets 4096 + 4096 >=
                        // 8192 and goes out as a full 4096 bytes with End set to 1.
                        if (offset + chunkSize >= contentLength)
                        {
                            chunkSize = contentLength - offset;
                            lastPage = 1;
                        }

                        // Copy content into chunk and encode base64 chunk
                        string chunk = Convert.ToBase64String(content.SubArray(offset, chunkSize));

                        // Create upload request
                        WriteFileRequest req = new WriteFileRequest()
                        {
                            Request = isFirmwareFile ? "upload_firmware" : (isConfigurationFile ? "params_write_file" : "file_write"),
                            Id = randomGenerator.Next(),
                            End = lastPage,
                            Data = new WriteFileData()
                            {
                                Name = fileName,
                                Type = 0,
                                Offset = offset,
                                Data = chunk
                            }
                        };

                        // Serialize parameters into json
                        string sendContent = JsonConvert.SerializeObject(req);

                        // Send request
                        if (!await this.SendAsync(sendContent))
                        {
                            // Disconnect
                            DisconnectFromDevice();

                            // Return result
                            return "Device communication error";
                        }

                        // Receive object from device
                        WriteFileResponse resp = await this.ReceiveObjectAsync<WriteFileResponse>();
                        // Each chunk waits for its own Id-matched reply before the next is sent,
                        // so chunks reach the device strictly in order.
                        if (resp == null || resp.Id != req.Id)
                        {
                            // Disconnect
                            DisconnectFromDevice();

                            // Return error
                            return "Device communication error";
                        }
                        // A device error stops the upload at this chunk. Chunks already sent stay
                        // sent; nothing here undoes them.
                        string error = DecodeError(resp.Error);
                        if (!string.IsNullOrWhiteSpace(error))
                        {
                            // Disconnect
                            DisconnectFromDevice();

                            // Return result
                            return error;
                        }

                        // Always advances by a full 4096. After the short last chunk this moves
                        // offset past contentLength, which ends the loop.
                        offset += 4096;
                        // Progress is reported only after the device accepts a chunk, so the value
                        // never runs ahead of confirmed data.
                        currentProgress += increment;
                        // Call progress
                        progress?.Invoke(currentProgress);
                    }
                    catch (Exception ex)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return "Device communication error";
                    }
                }

                // Disconnect
                DisconnectFromDevice();
            }
            finally
            {
                clientSemaphore.Release();
            }

            // Return result
            return result;
        }

        /// <summary>
        /// Writes the date time.
        /// </summary>
        /// <returns>The date time.</returns>
        /// <param name="dateTime">Date time.</param>
        public async Task<string> WriteDateTime(DateTime dateTime)
        {
            // The date and time fields are sent exactly as they are in dateTime, with no
            // conversion between local time and UTC and no milliseconds.
            string result = "";
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    // The outer try has no catch, so an exception outside the guarded send and
                    // receive reaches the caller after the semaphore is released.
                    return "Device communication error";
                }

                // Create upload request
                WriteDateTimeRequest req = new WriteDateTimeRequest()
                {
                    Request = "set_time",
                    Id = randomGenerator.Next(),
                    Data = new WriteDateTimeData()
                    {
                        Year = dateTime.Year,
                        Month = dateTime.Month,
                        Day = dateTime.Day,
                        Hour = dateTime.Hour,
                        Minute = dateTime.Minute,
                        Second = dateTime.Second
                    }
                };

                // Serialize parameters into json
                string sendContent = JsonConvert.SerializeObject(req);

                // Send request
                if (!await this.SendAsync(sendContent))
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return "Device communication error";
                }

                // Receive object from device
                WriteDateTimeResponse resp = await this.ReceiveObjectAsync<WriteDateTimeResponse>();
                if (resp == null || resp.Id != req.Id)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return error
                    return "Device communication error";
                }
                // An empty DecodeError result means the device reported success or an unrecognised
                // code; in both cases result stays empty.
                string error = DecodeError(resp.Error);
                if (!string.IsNullOrWhiteSpace(error))
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return error;
                }

                // Disconnect
                DisconnectFromDevice();
            }
            finally
            {
                clientSemaphore.Release();
            }

            // Return result
            return result;
        }

        /// <summary>
        /// Changes the light state.
        /// </summary>
        /// <returns>The light state.</returns>
        /// <param name="turnOn">If set to <c>true</c> turn on.</param>
        public async Task<string> ChangeLightState(bool turnOn)
        {
            // This method has an outer catch, so unexpected exceptions become a communication
            // error instead of reaching the caller.
            string result = "";
            try
            {
                // The request below always targets board 1 and sends turnOn as 1 or 0.
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    // A failed connection gives the general communication error, while a failed
                    // send further down returns its own, different message.
                    return "Device communication error";
                }

                // Create request
                ChangeLightStatusRequest req = new ChangeLightStatusRequest()
                {
                    Request = "force_light",
                    Id = randomGenerator.Next(),
                    BoardAddress = 1,
                    IsOn = turnOn ? 1 : 0
                };

                // Serialize parameters into json
                string sendContent = JsonConvert.SerializeObject(req);

                // Send request
                if (!await this.SendAsync(sendContent))
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return "Error sending request to device";
                }

                // Receive object from device
                ChangeLightStatusResponse resp = await this.ReceiveObjectAsync<ChangeLightStatusResponse>();
                if (resp == null || resp.Id != req.Id)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return error
                    return "Device communication error";
                }
                // A device error is returned at once after disconnecting; otherwise result stays
                // empty.
                string error = DecodeError(resp.Error);
                if (!string.IsNullOrWhiteSpace(error))
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return error;
                }

                // Disconnect
                DisconnectFromDevice();
            }
            catch (Exception ex)
            {
                // The catch only sets the message; the finally block still releases the semaphore.
                result = "Device communication error";
            }
            finally
            {
                clientSemaphore.Release();
            }

            // Return result
            return result;
        }

        /// <summary>
        /// Starts the defrost.
        /// </summary>
        /// <returns>The defrost.</returns>
        public async Task<ErrorCode> StartDefrost()
        {
            // Success is the starting value, and it is also what DecodeErrorToEnum returns for
            // unrecognised codes.
            ErrorCode result = ErrorCode.Success;
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    // Connection and send failures map to RequestError, and a missing or
                    // mismatched reply maps to ResponseError, so callers can tell which side of
                    // the exchange failed.
                    return ErrorCode.RequestError;
                }

                // Create request
                ChangeDefrostStatusRequest req = new ChangeDefrostStatusRequest()
                {
                    Request = "request_defrost",
                    Id = randomGenerator.Next(),
                    BoardAddress = 1
                };

                // Serialize parameters into json
                string sendContent = JsonConvert.SerializeObject(req);

                // Send request
                if (!await this.SendAsync(sendContent))
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return ErrorCode.RequestError;
                }

                // Receive object from device
                ChangeDefrostStatusResponse resp = await this.ReceiveObjectAsync<ChangeDefrostStatusResponse>();
                if (resp == null || resp.Id != req.Id)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return error
                    return ErrorCode.ResponseError;
                }

                // The device's code is mapped straight to an ErrorCode value, without the
                // page-dependent wording that DecodeError applies.
                result = DecodeErrorToEnum(resp.Error);

                // Disconnect
                DisconnectFromDevice();
            }
            catch (Exception ex)
            {
                // Unexpected exceptions are reported as ResponseError.
                result = ErrorCode.ResponseError;
            }
            finally
            {
                clientSemaphore.Release();
            }

            // Return result
            return result;
        }

        /// <summary>
        /// Stops the defrost.
        /// </summary>
        /// <returns>The defrost.</returns>
        public async Task<string> StopDefrost()
        {
            // Same request type as StartDefrost with a different request name, but it reports
            // through DecodeError text rather than ErrorCode.
            string result = "";
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    return "Device communication error";
                }

                // Create request
                ChangeDefrostStatusRequest req = new ChangeDefrostStatusRequest()
                {
                    Request = "stop_defrost",
                    Id = randomGenerator.Next(),
                    BoardAddress = 1
                };

                // Serialize parameters into json
                string sendContent = JsonConvert.SerializeObject(req);

                // Send request
                if (!await this.SendAsync(sendContent))
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return "Error sending request to device";
                }

                // Receive object from device
                ChangeDefrostStatusResponse resp = await this.ReceiveObjectAsync<ChangeDefrostStatusResponse>();
                if (resp == null || resp.Id != req.Id)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return error
                    return "Device communication error";
                }
                // Because DecodeError checks the App page flags, a generic error from the device
                // is worded for the page the user is on.
                string error = DecodeError(resp.Error);
                if (!string.IsNullOrWhiteSpace(error))
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return error;
                }

                // Disconnect
                DisconnectFromDevice();
            }
            catch (Exception ex)
            {
                // Exceptions become the communication-error text, and the finally block still
                // releases the semaphore.
                result = "Device communication error";
            }
            finally
            {
                clientSemaphore.Release();
            }

            // Return result
            return result;
        }

        /// <summary>
        /// Updates the peripheral parameters.
        /// </summary>
        /// <returns>The peripheral parameters.</returns>
        /// <param name="filename">Filename.</param>
        public async Task<string> UpdatePeripheralParameters(string filename)
        {
            // Sends only the file name in a single request; no file content travels with it.
            string result = "";
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    return "Device communication error";
                }

                // Create request
                UpdatePeripheralParametersRequest req = new UpdatePeripheralParametersRequest()
                {
                    Request = "update_periph_parameters",
                    Id = randomGenerator.Next(),
                    Data = new UpdatePeripheralParametersData()
                    {
                        Name = filename
                    }
                };

                // Serialize parameters into json
                string sendContent = JsonConvert.SerializeObject(req);

                // Send request
                if (!await this.SendAsync(sendContent))
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return "Device communication error";
                }

                // Receive object from device
                UpdatePeripheralParametersResponse resp = await this.ReceiveObjectAsync<UpdatePeripheralParametersResponse>();
                if (resp == null || resp.Id != req.Id)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return error
                    return "Device communication error";
                }
                // As in WriteDateTime, an empty result means success or an unrecognised code.
                string error = DecodeError(resp.Error);
                if (!string.IsNullOrWhiteSpace(error))
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return error;
                }

                // Disconnect
                DisconnectFromDevice();
            }
            finally
            {
                clientSemaphore.Release();
            }

            // Return result
            return result;
        }

        /// <summary>
        /// Gets the log samples for day.
        /// </summary>
        /// <returns>The log samples for day.</returns>
        /// <param name="day">Day.</param>
        public async Task<LogFileEncodedSamples> GetLogSamplesForDay(DateTime day, int boardAddress)
        {
            // Create result
            LogFileEncodedSamples result = new LogFileEncodedSamples();
            // Failures inside the page loop return the samples collected so far. An exception that
            // reaches the outer catch returns null instead.
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    return result;
                }

                // Generate file name for given day
                string dayFilename = day.ToString("yyyyMMdd") + $"_{boardAddress}.DAT";

                // The file name joins the day as yyyyMMdd with the board number, so board 2 gives
                // an eight-digit day stamp followed by _2.DAT. The page counter starts at 0.
                int pageIndex = 0;
                bool isDone = false;
                // Loop until we received all pages
                while (!isDone)
                {
                    try
                    {
                        // Create request
                        LogReadDayRequest req = new LogReadDayRequest()
                        {
                            Request = "log_read_day",
                            Id = randomGenerator.Next(),
                            Page = pageIndex++,
                            Day = dayFilename
                        };

                        // Serialize parameters into json
                        string sendContent = JsonConvert.SerializeObject(req);

                        // Send request
                        if (!await this.SendAsync(sendContent))
                        {
                            // Disconnect
                            DisconnectFromDevice();

                            // Return result
                            return result;
                        }

                        // Receive object from device
                        LogReadDayResponse resp = await this.ReceiveObjectAsync<LogReadDayResponse>();
                        // Each page must echo the Id and page index. The day file name is not
                        // compared in the reply.
                        if (resp == null || resp.Id != req.Id || resp.Page != req.Page)
                        {
                            // Disconnect
                            DisconnectFromDevice();

                            // Return result
                            return result;
                        }

                        // Generate final result
                        if (result.Names == null && resp.Samples != null && resp.Samples.Names != null)
                        {
                            // Column names are taken from the first page that carries them; names
                            // on later pages are ignored.
                            result.Names = resp.Samples.Names;
                        }
                        if (result.Samples == null)
                        {
                            // Samples is created even when no page holds samples, so a completed
                            // read always returns a non-null list.
                            result.Samples = new List<byte[]>();
                        }
                        if (resp.Samples != null && resp.Samples.Samples != null)
                        {
                            foreach (LogSampleValue sample in resp.Samples.Samples)
                            {
                                try
                                {
                                    // Each sample arrives as base64 and is stored as raw bytes. A
                                    // sample that fails to decode is dropped without stopping the
                                    // read, so rows can be missing.
                                    result.Samples.Add(Convert.FromBase64String(sample.Values));
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                        // IsEnd ends the loop; pages are appended in request order because each
                        // reply must match its page index.
                        isDone = resp.IsEnd;
                    }
                    catch (Exception ex)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return result;
                    }
                }

                // Disconnect
                DisconnectFromDevice();

                // Return result
                return result;
            }
            catch (Exception ex)
            {
                // Disconnect
                DisconnectFromDevice();

                // Return result
                return null;
            }
            finally
            {
                clientSemaphore.Release();
            }
        }

        /// <summary>
        /// Scans the wifi.
        /// </summary>
        /// <returns>The wifi.</returns>
        public async Task<List<AccessPoint>> ScanWifi()
        {
            // Create result
            List<AccessPoint> result = new List<AccessPoint>();
            // Every failure path returns the empty list created above.
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    return result;
                }

                try
                {
                    // Create request
                    BaseRequest req = new BaseRequest()
                    {
                        Request = "wifi_scan",
                        Id = randomGenerator.Next()
                    };

                    // Serialize parameters into json
                    string sendContent = JsonConvert.SerializeObject(req);

                    // Send request
                    if (!await this.SendAsync(sendContent))
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return result;
                    }

                    // Receive object from device
                    WifiScanResponse resp = await this.ReceiveObjectAsync<WifiScanResponse>();
                    // After these checks the reply's own AccessPoints list is returned as it is,
                    // rather than the empty list that only failure paths return.
                    if (resp == null || resp.Id != req.Id)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return result;
                    }

                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return resp.AccessPoints;
                }
                catch (Exception ex)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return result;
                }
            }
            finally
            {
                clientSemaphore.Release();
            }
        }

        /// <summary>
        /// Connects to wifi.
        /// </summary>
        /// <returns>The to wifi.</returns>
        public async Task<string> ConnectToWifi(string ssid, string password)
        {
            // Sends the SSID and password the device should join and returns the decoded device
            // error, with an empty string on success.
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    return "Device communication error";
                }

                try
                {
                    // Create request
                    ConnectWifiRequest req = new ConnectWifiRequest()
                    {
                        Request = "wifi_set",
                        Id = randomGenerator.Next(),
                        AccessPoint = new ConnectWifiRequestAccessPoint()
                        {
                            SSID = ssid,
                            Password = password
                        }
                    };

                    // Serialize parameters into json
                    string sendContent = JsonConvert.SerializeObject(req);

                    // Send request
                    if (!await this.SendAsync(sendContent))
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return "Device communication error";
                    }

                    // Receive object from device
                    ConnectWifiResponse resp = await this.ReceiveObjectAsync<ConnectWifiResponse>();
                    // Only the Id is compared; the access point data is not echoed or checked.
                    if (resp == null || resp.Id != req.Id)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return "Device communication error";
                    }

                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return DecodeError(resp.Error);
                }
                catch (Exception ex)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return "Device communication error";
                }
            }
            finally
            {
                clientSemaphore.Release();
            }
        }

        /// <summary>
        /// Disconnects from wifi.
        /// </summary>
        /// <returns>The from wifi.</returns>
        public async Task<string> DisconnectFromWifi()
        {
            // Sends a bare wifi_disconnect request and returns the decoded device error.
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    return "Device communication error";
                }

                try
                {
                    // Create request
                    BaseRequest req = new BaseRequest()
                    {
                        Request = "wifi_disconnect",
                        Id = randomGenerator.Next()
                    };

                    // Serialize parameters into json
                    string sendContent = JsonConvert.SerializeObject(req);

                    // Send request
                    if (!await this.SendAsync(sendContent))
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return "Device communication error";
                    }

                    // Receive object from device
                    DisconnectWifiResponse resp = await this.ReceiveObjectAsync<DisconnectWifiResponse>();
                    if (resp == null || resp.Id != req.Id)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return "Device communication error";
                    }

                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return DecodeError(resp.Error);
                }
                catch (Exception ex)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return "Device communication error";
                }
            }
            finally
            {
                clientSemaphore.Release();
            }
        }

        /// <summary>
        /// Updates the firmware.
        /// </summary>
        /// <returns>The firmware.</returns>
        public async Task<string> UpdateFirmware()
        {
            // Sends a bare request_programming request with no data and returns the decoded device
            // error.
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    return "Device communication error";
                }

                try
                {
                    // Create request
                    BaseRequest req = new BaseRequest()
                    {
                        Request = "request_programming",
                        Id = randomGenerator.Next()
                    };

                    // Serialize parameters into json
                    string sendContent = JsonConvert.SerializeObject(req);

                    // Send request
                    if (!await this.SendAsync(sendContent))
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return "Device communication error";
                    }

                    // Receive object from device
                    UpdateFirmwareResponse resp = await this.ReceiveObjectAsync<UpdateFirmwareResponse>();
                    // An empty string from DecodeError means the device accepted the request or
                    // sent an unrecognised code.
                    if (resp == null || resp.Id != req.Id)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return "Device communication error";
                    }

                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return DecodeError(resp.Error);
                }
                catch (Exception ex)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return "Device communication error";
                }
            }
            finally
            {
                clientSemaphore.Release();
            }
        }

        /// <summary>
        /// Deletes the firmwares.
        /// </summary>
        /// <returns>The firmwares.</returns>
        public async Task<string> DeleteFirmwares()
        {
            // Sends a bare firmwares_delete request with no arguments.
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    return "Device communication error";
                }

                try
                {
                    // Create request
                    BaseRequest req = new BaseRequest()
                    {
                        Request = "firmwares_delete",
                        Id = randomGenerator.Next()
                    };

                    // Serialize parameters into json
                    string sendContent = JsonConvert.SerializeObject(req);

                    // Send request
                    if (!await this.SendAsync(sendContent))
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return "Device communication error";
                    }

                    // Receive object from device
                    UpdateFirmwareResponse resp = await this.ReceiveObjectAsync<UpdateFirmwareResponse>();
                    // The reply is read as UpdateFirmwareResponse, and only its Id and Error are
                    // used.
                    if (resp == null || resp.Id != req.Id)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return "Device communication error";
                    }

                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return DecodeError(resp.Error);
                }
                catch (Exception ex)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return "Device communication error";
                }
            }
            finally
            {
                clientSemaphore.Release();
            }
        }

        /// <summary>
        /// Deletes the configuration files.
        /// </summary>
        /// <returns>The configuration files.</returns>
        public async Task<string> DeleteConfigurationFiles()
        {
            // Sends a bare params_delete_files request and returns the decoded device error.
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    return "Device communication error";
                }

                try
                {
                    // Create request
                    BaseRequest req = new BaseRequest()
                    {
                        Request = "params_delete_files",
                        Id = randomGenerator.Next()
                    };

                    // Serialize parameters into json
                    string sendContent = JsonConvert.SerializeObject(req);

                    // Send request
                    if (!await this.SendAsync(sendContent))
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return "Device communication error";
                    }

                    // Receive object from device
                    DeleteConfigurationFilesResponse resp = await this.ReceiveObjectAsync<DeleteConfigurationFilesResponse>();
                    if (resp == null || resp.Id != req.Id)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return "Device communication error";
                    }

                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return DecodeError(resp.Error);
                }
                catch (Exception ex)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return "Device communication error";
                }
            }
            finally
            {
                clientSemaphore.Release();
            }
        }

        /// <summary>
        /// Requests the reboot.
        /// </summary>
        /// <returns>The reboot.</returns>
        public async Task<string> RequestReboot()
        {
            // Sends a bare request_reboot request. The reply is read before the connection is
            // closed, so a device that drops the socket first is reported as a communication
            // error.
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    return "Device communication error";
                }

                try
                {
                    // Create request
                    BaseRequest req = new BaseRequest()
                    {
                        Request = "request_reboot",
                        Id = randomGenerator.Next()
                    };

                    // Serialize parameters into json
                    string sendContent = JsonConvert.SerializeObject(req);

                    // Send request
                    if (!await this.SendAsync(sendContent))
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return "Device communication error";
                    }

                    // Receive object from device
                    RequestRebootResponse resp = await this.ReceiveObjectAsync<RequestRebootResponse>();
                    if (resp == null || resp.Id != req.Id)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return "Device communication error";
                    }

                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return DecodeError(resp.Error);
                }
                catch (Exception ex)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return "Device communication error";
                }
            }
            finally
            {
                clientSemaphore.Release();
            }
        }

        /// <summary>
        /// Gets the configuration files list.
        /// </summary>
        /// <returns>The configuration files list.</returns>
        public async Task<(string, List<string>)> GetConfigurationFilesList()
        {
            // Returns a pair of error text and file list. Failures give the message with a null
            // list; success gives an empty message and the list, which can be empty.
            try
            {
                await clientSemaphore.WaitAsync();

                // Connect to device
                if (!await ConnectToDevice())
                {
                    return ("Device communication error", null);
                }

                try
                {
                    // Create request
                    BaseRequest req = new BaseRequest()
                    {
                        Request = "params_list_files",
                        Id = randomGenerator.Next()
                    };

                    // Serialize parameters into json
                    string sendContent = JsonConvert.SerializeObject(req);

                    // Send request
                    if (!await this.SendAsync(sendContent))
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return ("Device communication error", null);
                    }

                    // Receive object from device
                    ListConfigurationFilesResponse resp = await this.ReceiveObjectAsync<ListConfigurationFilesResponse>();
                    if (resp == null || resp.Id != req.Id)
                    {
                        // Disconnect
                        DisconnectFromDevice();

                        // Return result
                        return ("Device communication error", null);
                    }

                    // Disconnect
                    DisconnectFromDevice();

                    List<string> files = new List<string>();
                    // A missing Files list makes this foreach throw. The catch below then reports
                    // a communication error and disconnects again, which does nothing once client
                    // is null.
                    foreach (ListConfigurationFilesResponseData item in resp.Files)
                    {
                        // Only each entry's Name is kept, in the order the device listed them.
                        files.Add(item.Name);
                    }

                    // Return result
                    return ("", files);
                }
                catch (Exception ex)
                {
                    // Disconnect
                    DisconnectFromDevice();

                    // Return result
                    return ("Device communication error", null);
                }
            }
            finally
            {
                clientSemaphore.Release();
            }
        }

        /// <summary>
        /// Decodes the error.
        /// </summary>
        /// <returns>The error.</returns>
        /// <param name="error">Error.</param>
        private string DecodeError(string error)
        {
            // Codes are matched exactly and case-sensitively. Equals is called on error itself, so
            // a null code throws, and the caller's own handling decides the result.
            if (error.Equals("ERR_CMD_GENERIC"))
            {
                // The generic code is worded for the page the user is on, with the flags checked
                // in this order; when more than one App flag is true, the first match wins.
                if (App.IsOnDeicingPage)
                    return "Defrost denied - Check parameter sert";
                if (App.IsOnLightSettingsPage)
                    return "Wrong light parameter set";
                if (App.IsOnProgrammingPage)
                    return "Parameter upload error";

                // Used when none of the three page flags is set.
                return "Generic error occurred";
            }

            if (error.Equals("ERR_CMD_FORMAT"))
            {
                return "Wrong request format";
            }

            if (error.Equals("ERR_CMD_UNKNOWN"))
            {
                return "Unknown request detected";
            }

            if (error.Equals("ERR_CMD_IO"))
            {
                return "I/O error";
            }

            if (error.Equals("ERR_CMD_TIMEOUT"))
            {
                return "Hit device timeout";
            }

            if (error.Equals("ERR_CMD_NORES"))
            {
                return "Unknown resource";
            }

            // Any other text, including an empty code, maps to an empty string, and callers treat
            // that as success.
            return "";
        }

        /// <summary>
        /// Decode error to enum.
        /// </summary>
        /// <returns>The error to enum.</returns>
        /// <param name="error">Error.</param>
        private ErrorCode DecodeErrorToEnum(string error)
        {
            // Matches the same codes as DecodeError, but returns enum values and uses no
            // page-dependent wording.
            if (error.Equals("ERR_CMD_GENERIC"))
            {
                return ErrorCode.GenericError;
            }

            if (error.Equals("ERR_CMD_FORMAT"))
            {
                return ErrorCode.FormatError;
            }

            if (error.Equals("ERR_CMD_UNKNOWN"))
            {
                return ErrorCode.UnknownError;
            }

            if (error.Equals("ERR_CMD_IO"))
            {
                return ErrorCode.IOError;
            }

            if (error.Equals("ERR_CMD_TIMEOUT"))
            {
                return ErrorCode.TimeoutError;
            }

            if (error.Equals("ERR_CMD_NORES"))
            {
                return ErrorCode.NoResourceError;
            }

            // Unrecognised codes count as Success, just as DecodeError returns an empty string for
            // them.
            return ErrorCode.Success;
        }
        #endregion
    }
}
