/*
 * Answers two availability questions for the app. ChecarInternetDisponivel only asks the
 * connectivity plugin whether the device has a network connection. ChecarServidorDisponivel checks
 * in three steps: the device connection, then a public host on port 80 within 5000 ms, then a real
 * GET of the server root through MakeRequestAsync. It returns true only when that request gives
 * back a body. Errors inside MakeRequestAsync and ChecarInternetDisponivel come back as null or
 * false, not as exceptions.
 */
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;


namespace VelnoZa.Service
{
    class InternetDisponivel
    {
        /// <summary>
        /// The root is requested only to prove the server answers; the body it returns is never
        /// examined.
        /// </summary>
        private const string CheckUrl = "https://servidor.transporte.example:9644/";

        /// <summary>
        /// Verifica se o servidor principal está disponível
        /// </summary>
        /// <returns>Retorna TRUE caso o servidor esteja disponível ou FALSE caso contrário</returns>
        public async Task<bool> ChecarServidorDisponivel()
        {
            try
            {
            if (!CrossConnectivity.Current.IsConnected)
            {
                
                return false;
            }
            else
            {
                // An outside host is tried first, so a device that is connected but has no real
                // internet gets false before the server is contacted.
                var canReach = await CrossConnectivity.Current.IsRemoteReachable("google.com", 80, 5000);

                if (canReach)
                {

                    var iNetRequest = (HttpWebRequest)WebRequest.Create(CheckUrl);

                    var response = await this.MakeRequestAsync(CheckUrl);

                    // MakeRequestAsync returns null on any exception, including timeouts and error
                    // statuses raised by GetResponse. An empty body comes back as "", which still
                    // counts as reachable.
                    if (response == null)
                    {
                        return false;
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            }
            catch (WebException ex)
            {
                // Only WebException is caught here, because MakeRequestAsync already handles its
                // own errors.
                return false;
            }
        }
        private async Task<string> MakeRequestAsync(string url)
        {
            // The blocking GetResponse runs on a thread-pool thread, so the caller is not held for
            // up to the 15000 ms timeout.
            var responseText = await Task.Run(() =>
            {
                try
                {
      
                    var request = WebRequest.Create(url) as HttpWebRequest;

                    request.Timeout = 15000;
                    var response = request.GetResponse();
                    var stream = response.GetResponseStream();

                    return new StreamReader(stream).ReadToEnd();
                }
                catch (Exception ex)
                {
                    return null;
                }
            });

            return responseText;
        }

        public async Task<bool> ChecarInternetDisponivel()
        {
            // The synchronous IsConnected check runs through Task.Run, which gives it the same
            // awaitable form as the server check; if the plugin throws, the result is false.
            var isConnected = await Task.Run(() =>
            {
                try
                {
                    
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        
                        return true;
                    }
                    else
                    {
                       
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            });

            return isConnected;
        }
    }
}
