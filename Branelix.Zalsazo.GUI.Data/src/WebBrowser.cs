using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using Branelix.Auxiliary;
using log4net;

namespace Branelix.Zalsazo.GUI.Data
{
    public class WebBrowser 
    {
        /// <summary>
        /// ConnectionTimeout is in milliseconds: 300000 gives five minutes.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const int ConnectionTimeout = 300000;
        
        private readonly bool _storeCookies;

        string _sendParams = "";
        string _curval = "";

        public WebBrowser(bool storecookies)
        {
            _storeCookies = storecookies;
        }

        public void ClearParams()
        {
            _sendParams = "";
            _curval = "";
        }

        /// <summary>
        /// Every byte is percent-encoded, letters included; for example a value whose single
        /// Windows-1251 byte is 0xE0 becomes "%E0".
        /// </summary>
        public void AddParam(string name, string value)
        {
            _curval = value;
            if (_sendParams != "")
                _sendParams += "&";
            
            // Encoding the value in code page 1251 matches the windows-1251 declaration that
            // XmlRequest puts on the request.
            var bytes = Encoding.GetEncoding(1251).GetBytes(value);
            var chars = new char[bytes.Length*3];

            for (int i = 0; i < bytes.Length; i++)
            {
                chars[3*i] = '%';
                var k = bytes[i]/16;
                if (k < 10)                
                    chars[3*i+1] = (char)(k + 48);                
                else
                    chars[3*i+1] = (char)(k - 10 + 65);
                
                k = bytes[i]%16;
                if (k < 10)
                    chars[3*i+2] = (char)(k + 48);
                else
                    chars[3*i+2] = (char)(k - 10 + 65);
            }

            _sendParams += name + "=" + new string(chars);
        }
        
        public string SendRequest(string url)
        {
            return SendRequest(url, true);
        }

        public string SendRequest(string url, bool post)
        {
            HttpWebResponse response = null;
            try
            {
                try
                {
                    var request = (HttpWebRequest)WebRequest.Create(url);
                    request.Timeout = ConnectionTimeout;
                    // A fresh container is used on every call; saved cookies are copied in only
                    // when storing is on.
                    request.CookieContainer = new CookieContainer();
                    if (_storeCookies && Cookies != null)
                    {
                        request.CookieContainer.Add(Cookies);
                    }
                    if (_sendParams != "")
                    {
                        request.Method = "POST";
                        request.ContentType = "application/x-www-form-urlencoded";
                        var arr = Encoding.ASCII.GetBytes(_sendParams);
                        request.ContentLength = arr.Length;
                        var s = request.GetRequestStream();
                        s.Write(arr, 0, arr.Length);
                        s.Close();
                        // Parameters are cleared only after a successful write, so one set is
                        // never sent twice.
                        ClearParams();
                    }                    
                    response = (HttpWebResponse)request.GetResponse();
                    // The response cookies are read back from the container so server-set cookies
                    // are kept for the next call.
                    response.Cookies = request.CookieContainer.GetCookies(request.RequestUri);
                    
                    if (_storeCookies)
                    {
                        Cookies = response.Cookies;
                    }
                }                
                catch(WebException ex)
                {
                    response = ex.Response as HttpWebResponse;
                    Log.Error(ex);                    
                    // The failed request's last parameter value goes into the error text; the
                    // response is still closed in finally.
                    throw new CError(ex.Message, "Error in request. " + _curval);
                }

                var stream = response.GetResponseStream();
                // The reply is decoded with the system ANSI code page.
                var encoding = Encoding.Default;

                if (stream != null)
                {
                    var reader = new StreamReader(stream, encoding);
                    return reader.ReadToEnd();
                }
                return "";
            }
            finally
            {
                if (response != null)
                    response.Close();
            }
        }

        public CookieCollection Cookies { get; set; }
    }
}
