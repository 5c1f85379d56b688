/*
 * Turns a latitude and longitude into a readable address with the Maps Geocoder, returning the
 * first address found followed by a newline.
 */
using System;
using Xamarin.Forms.Maps;
using System.Threading.Tasks;

namespace VelnoZa
{
    class ObterEnderecoPorLatLng
    {
        private Geocoder geoCoder;
        
        public async Task<string> EnderecoLatLong(double _latitude, double _longitude)
        {
           
            try
            {
                
                geoCoder = new Geocoder();
                string strEndereco = string.Empty;
                Position position = new Position(_latitude, _longitude);
                var possibleAddresses = await geoCoder.GetAddressesForPositionAsync(position);

                foreach (var address in possibleAddresses)
                {
                    strEndereco = address + "\n"; 
                
                    break;
                }
                // This is empty when the geocoder finds no address, and any exception also yields
                // an empty string.
                return strEndereco;

                
            }
            catch (Exception)
            {
                return string.Empty; ;
            }

        }
    }
}
