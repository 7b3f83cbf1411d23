/*
 * Shared networking and helper routines: a connectivity check, Base64 conversions, and GET,
 * DELETE, POST and PUT requests that send an XML Accept header and a Basic Authorization header
 * built from the caller's string. Each request method returns the response body as a string and
 * reports failure through the static postError flag rather than by throwing. The flag is cleared
 * at the start of a call and set on any exception or when no body was read. Callers therefore
 * check postError right after a request and before the next one, since each request call resets
 * it. A helper also plays a sound resource once.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Android.Content;
using Android.Net;
using Android.Media;
using Android.Util;
using Android.Widget;
using Android.Graphics;

namespace BTLoader
{
    class BackendComms
    {
        /// <summary>
        /// Holds the outcome of the most recent request call. It is static and shared, so two
        /// requests in flight at once can overwrite each other's value.
        /// </summary>
        public static bool postError = false;

        /// <summary>
        /// The request methods take a full URL as a parameter and do not read this value.
        /// </summary>
        public static string defaultUrl = "https://api.vendor.example";

        /// <summary>
        /// Returns true when any network whose type name is WIFI or MOBILE is connected. Networks
        /// with other type names are ignored, so a device connected only through another kind of
        /// link returns false.
        /// </summary>
        public static bool HaveNetworkConnection(Context context)
        {
            var connectivityManager = (ConnectivityManager)
              context.GetSystemService(Context.ConnectivityService);

            bool haveConnectedWifi = false;
            bool haveConnectedMobile = false;

            foreach (NetworkInfo ni in connectivityManager.GetAllNetworkInfo())
            {
                // Equals is an ordinal, case-sensitive comparison, so only the exact strings WIFI
                // and MOBILE match.
                if (ni.TypeName.Equals("WIFI"))
                    if (ni.IsConnected)
                        haveConnectedWifi = true;
                if (ni.TypeName.Equals("MOBILE"))
                    if (ni.IsConnected)
                        haveConnectedMobile = true;
                }
            return haveConnectedWifi || haveConnectedMobile;
        }

        /// <summary>
        /// Encodes the string as ASCII before Base64, so each non-ASCII character becomes '?'
        /// first. For example, "ab" gives bytes 0x61 0x62 and returns "YWI=".
        /// </summary>
        public static string StringToBase64String(string inputString)
        {
            byte[] b = System.Text.Encoding.ASCII.GetBytes(inputString);
            return System.Convert.ToBase64String(b);
        }

        public static string ByteArrayToBase64String(byte[] inArray)
        {
            return System.Convert.ToBase64String(inArray);
        }

        /// <summary>
        /// Decodes Base64 and reads the bytes as ASCII. Unlike the byte-array variant below,
        /// invalid Base64 throws a FormatException to the caller.
        /// </summary>
        public static string StringToBase64DecodeString(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.ASCII.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Returns null instead of throwing when the input is not valid Base64, so callers must
        /// check for null.
        /// </summary>
        public static byte[] StringToBase64DecodeStringByteArray(string base64EncodedData)
        {
            try
            {
                var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
                return base64EncodedBytes;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Sends a GET and returns the body. A WebException from the response step returns the
        /// server's error body as it is, without the "Web Exception : " prefix that the outer
        /// handlers add. Other failures return a prefixed message, and each failure path leaves
        /// postError true.
        /// </summary>
        public async static Task<string> DoAsyncGet(string url, string dat)
        {
            postError = false;
            string responseFromServer = "";
            try
            {

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Accept = "application/xml";
                request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.None;
                request.Credentials = CredentialCache.DefaultCredentials;
                // dat is placed after "Basic " unchanged, so it must already be in the form the
                // server expects. An empty string sends just "Basic ".
                request.Headers.Add("Authorization", "Basic " + dat);

                Stream datastream;
                try {
                    WebResponse response = await request.GetResponseAsync();
                    datastream = response.GetResponseStream();
                }
                catch (WebException ex) {

                    // A non-success HTTP status surfaces here. Its body is returned so the caller
                    // can show the server's own message.
                    string resp = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                    postError = true;
                    return resp;
                }
                if (datastream != null)
                {
                    StreamReader reader = new StreamReader(datastream);
                    responseFromServer = reader.ReadToEnd();
                    reader.Close();

                    return responseFromServer;
                }
                else
                {
                    return responseFromServer;

                }
            }
            catch (WebException ex)
            {
                postError = true;
                // Without a response, such as when the connection itself failed, only the
                // exception message is available.
                if (ex.Response != null)
                {
                    string resp = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                    return "Web Exception : " + resp;
                }
                return "Web Exception : " + ex.Message;
            }
            catch (Exception ex)
            {
                postError = true;
                // Any other failure, such as an invalid URL rejected by WebRequest.Create, ends
                // here with the "Exception : " prefix.
                return "Exception : " + ex.Message;
            }
            finally
            {
                // This runs after every return path, so an empty body counts as an error even from
                // a successful request. It can change only the flag, not the string already being
                // returned.
                if (responseFromServer == "")
                {
                    postError = true;
                }
            }
        }

        /// <summary>
        /// Blocking twin of DoAsyncGet, with the same headers, error strings and postError rules.
        /// It holds the calling thread until the server replies.
        /// </summary>
        public static string DoGet(string url, string dat)
        {
            postError = false;
            string responseFromServer = "";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Accept = "application/xml";
                request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.None;
                request.Credentials = CredentialCache.DefaultCredentials;
                request.Headers.Add("Authorization", "Basic " + dat);

                Stream datastream;
                try
                {
                    WebResponse response = request.GetResponse();
                    datastream = response.GetResponseStream();
                }
                catch (WebException ex) {

                    string resp = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                    postError = true;
                    return resp;
                }
                if (datastream != null)
                {
                    StreamReader reader = new StreamReader(datastream);
                    responseFromServer = reader.ReadToEnd();
                    reader.Close();

                    return responseFromServer;

                }
                else {
                    return responseFromServer;

                }
            }
            catch (WebException ex)
            {
                postError = true;
                if (ex.Response != null)
                {
                    string resp = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                    return "Web Exception : " + resp;
                }
                return "Web Exception : " + ex.Message;
            }
            catch (Exception ex)
            {
                postError = true;
                return "Exception : " + ex.Message;
            }
            finally {
                if (responseFromServer == "") { 
                    postError = true;
                }
            }
        }
        /// <summary>
        /// Same flow as DoAsyncGet but with the DELETE method, so a delete that answers with an
        /// empty body still leaves postError true.
        /// </summary>
        public async static Task<string> DoAsyncDelete(string url, string dat)
        {
            postError = false;
            string responseFromServer = "";
            try
            {

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "DELETE";
                request.Accept = "application/xml";
                request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.None;
                request.Credentials = CredentialCache.DefaultCredentials;
                request.Headers.Add("Authorization", "Basic " + dat);

                Stream datastream;
                try
                {
                    WebResponse response = await request.GetResponseAsync();
                    datastream = response.GetResponseStream();
                }
                catch (WebException ex)
                {

                    string resp = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                    postError = true;
                    return resp;
                }
                if (datastream != null)
                {
                    StreamReader reader = new StreamReader(datastream);
                    responseFromServer = reader.ReadToEnd();
                    reader.Close();

                    return responseFromServer;
                }
                else
                {
                    return responseFromServer;

                }
            }
            catch (WebException ex)
            {
                postError = true;
                if (ex.Response != null)
                {
                    string resp = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                    return "Web Exception : " + resp;
                }
                return "Web Exception : " + ex.Message;
            }
            catch (Exception ex)
            {
                postError = true;
                return "Exception : " + ex.Message;
            }
            finally
            {
                if (responseFromServer == "")
                {
                    postError = true;
                }
            }
        }

        /// <summary>
        /// Sends dat as an XML body with Basic auth and returns the response body. Unlike the GET
        /// path, no inner handler catches a WebException here, so it is reported with the "Web
        /// Exception : " prefix.
        /// </summary>
        public async static Task<string> DoAsyncPost(string url, string auth, string dat)
        {
            postError = false;
            string responseFromServer = "";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.Credentials = CredentialCache.DefaultCredentials;
                request.Accept = "application/xml";
                request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.None;
                request.Credentials = CredentialCache.DefaultCredentials;
                request.Headers.Add("Authorization", "Basic " + auth);

                string data = dat;
                // An empty body is replaced by one space, so the request always carries at least
                // one byte.
                if (data.Length == 0)
                    data = " ";
                // ContentLength is taken from the UTF-8 byte count, not the character count. For
                // example, "é" is one character but two bytes.
                byte[] byteArray = Encoding.UTF8.GetBytes(data);

                // Set the ContentType property of the WebRequest.  
                request.ContentLength = byteArray.Length;
                request.ContentType = "application/xml";

                // Get the request stream.  
                Stream dataStream = await request.GetRequestStreamAsync();

                // Write the data to the request stream.  
                dataStream.Write(byteArray, 0, byteArray.Length);
                // Close the Stream object.  
                dataStream.Close();

                // Get the response.  
                WebResponse response = await request.GetResponseAsync();

                // Get the stream containing content returned by the server.  
                Stream datastream = response.GetResponseStream();

                // Open the stream using a StreamReader for easy access.  
                StreamReader reader = new StreamReader(datastream);

                // Read the content.  
                responseFromServer = reader.ReadToEnd();

                // Clean up the streams.  
                reader.Close();
                datastream.Close();
                // Closing the response as well as the reader releases its connection.
                response.Close();
                return responseFromServer;


            }
            catch (WebException ex)
            {
                // Reached for non-success statuses and network failures. It returns the server's
                // body when there is one, and otherwise the exception message.
                postError = true;
                if (ex.Response != null)
                {
                    string resp = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                    return "Web Exception : " + resp;
                }
                return "Web Exception : " + ex.Message;
            }
            catch (Exception ex)
            {
                postError = true;
                return "Exception : " + ex.Message;
            }
            finally
            {
                if (responseFromServer == "")
                {
                    postError = true;
                }
            }
        }

        /// <summary>
        /// Same steps as DoAsyncPost but with the PUT method, including the one-space body for
        /// empty input and the prefixed error strings.
        /// </summary>
        public async static Task<string> DoAsyncPut(string url, string auth, string dat)
        {
            postError = false;
            string responseFromServer = "";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "PUT";
                request.Credentials = CredentialCache.DefaultCredentials;
                request.Accept = "application/xml";
                request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.None;
                request.Credentials = CredentialCache.DefaultCredentials;
                request.Headers.Add("Authorization", "Basic " + auth);

                string data = dat;
                if (data.Length == 0)
                    data = " ";
                byte[] byteArray = Encoding.UTF8.GetBytes(data);

                // Set the ContentType property of the WebRequest.  
                request.ContentLength = byteArray.Length;
                request.ContentType = "application/xml";

                // Get the request stream.  
                Stream dataStream = await request.GetRequestStreamAsync();

                // Write the data to the request stream.  
                dataStream.Write(byteArray, 0, byteArray.Length);
                // Close the Stream object.  
                dataStream.Close();

                // Get the response.  
                WebResponse response = await request.GetResponseAsync();

                // Get the stream containing content returned by the server.  
                Stream datastream = response.GetResponseStream();

                // Open the stream using a StreamReader for easy access.  
                StreamReader reader = new StreamReader(datastream);

                // Read the content.  
                responseFromServer = reader.ReadToEnd();

                // Clean up the streams.  
                reader.Close();
                datastream.Close();
                response.Close();
                return responseFromServer;


            }
            catch (WebException ex)
            {
                postError = true;
                if (ex.Response != null)
                {
                    string resp = new StreamReader(ex.Response.GetResponseStream()).ReadToEnd();
                    return "Web Exception : " + resp;
                }
                return "Web Exception : " + ex.Message;
            }
            catch (Exception ex)
            {
                postError = true;
                return "Exception : " + ex.Message;
            }
            finally
            {
                if (responseFromServer == "")
                {
                    postError = true;
                }
            }
        }

        /// <summary>
        /// Plays a sound resource once without blocking. The player releases itself in its
        /// Completion handler, so callers keep no reference and need no cleanup.
        /// </summary>
        public static void PlayAlertTone(Context context, int resid)
        {
            MediaPlayer mp = MediaPlayer.Create(context, resid);
            mp.Completion += (sender, e) => mp.Release();
            mp.Start();
        }
    }
    }
