/*
 * Fetches user data and profile photos from the Graph API with an app-only token, and builds SVG
 * placeholder avatars when no photo exists. Each Graph call first runs TryGetToken, which posts
 * client credentials from the SharePoint integration settings to the login endpoint. If the token
 * request fails, the method returns a failure object instead of calling Graph. GetUserPhoto turns
 * a 404 into a 200 SVG through UpdateDefaultAvatarResponse, which draws initials on a random grey
 * from GenerateRandomBackgroundColor and GetLuminance. Each method creates its own HttpClient and
 * waits on the calls through .Result.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Text;
using Attain.Core.Contract.Configuration;

namespace Attain.Core.Contract.Misc
{
    public class AvatarHelper
    {
        /// <summary>
        /// This is read on every access, so a settings change is seen at the next call. The
        /// fallback applies when the SharePoint settings or their GraphBaseUrl are missing. Callers
        /// append relative paths such as users?..., so the base must end with a slash.
        /// </summary>
        static string GraphBaseUrl => Sfx.Resolve<IAttainSettingsProvider>().GetIntegrations().SharePoint?.GraphBaseUrl ?? "https://graph.microsoft.com/v1.0/";

        /// <summary>
        /// On success it returns true with token set and fail left null. On failure it returns
        /// false with token left null and fail set to an anonymous { type = "auth", message }
        /// holding the token endpoint's response body.
        /// </summary>
        static bool TryGetToken(out string token, out object fail)
        {
            token = null;
            fail = null;

            using (var client = new HttpClient())
            {
                var settings = Sfx.Resolve<IAttainSettingsProvider>();
                var integrations = settings.GetIntegrations();
                // Missing settings become empty strings, so the request is still sent and a
                // rejection comes back through the failure branch.
                var clientId = integrations.SharePoint?.ClientId ?? "";
                var tenantId = integrations.SharePoint?.TenantId ?? "";
                var clientSecret = integrations.SharePoint?.ClientToken ?? "";

                // The tenant id is joined to this base as a relative path, forming
                // <base><tenantId>/oauth2/v2.0/token.
                client.BaseAddress = new Uri(integrations.SharePoint?.LoginBaseUrl ?? "https://login.microsoftonline.com/");

                // Add headers to the client not much is really needed
                client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("attain-core", AssemblyInfo.AssemblyFileVersion));
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));

                // Now we need to add all the parameters we need else it won't return an authentication token
                // Add own required parameters here, these are required by Azure
                var request = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "client_id", clientId },
                    { "scope", "https://graph.microsoft.com/.default" },
                    { "client_secret", clientSecret },
                    { "grant_type", "client_credentials" },
                });

                //Send the request out
                var response = client.PostAsync($"{tenantId}/oauth2/v2.0/token", request).Result;
                if (response.IsSuccessStatusCode)
                {
                    // The body is parsed as dynamic JSON so access_token can be read by name; if
                    // the member is absent, the token is null while true is still returned.
                    dynamic values = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().Result);
                    token = values.access_token;
                    return true;
                }
                else
                {
                    var result = response.Content.ReadAsStringAsync().Result;

                    // The raw error body is kept as message so callers can pass it back unchanged.
                    fail = new { type = "auth",
                        message = result
                    };
                    return false;
                }
            }
        }

        /// <summary>
        /// Looks a user up by userPrincipalName and returns the parsed response body as a JObject
        /// on success. A token failure returns the auth object instead. A Graph error returns an
        /// anonymous { type = "avatars", message } holding the error body, so callers must tell
        /// these three shapes apart.
        /// </summary>
        public static object GetUser(string userId)
        {
            // A null or empty id throws ArgumentException before any token or network call is
            // made.
            ArgumentException.ThrowIfNullOrEmpty(userId);

            if (TryGetToken(out var token, out var fail) == false)
                return fail;

            object result;
            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(GraphBaseUrl);

                // Add headers to the client not much is really needed
                client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("attain-core", AssemblyInfo.AssemblyFileVersion));
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                // userId is URI-escaped and quoted inside the OData filter, and only id,
                // displayName and userPrincipalName are selected.
                var request = $"users?$filter=userPrincipalName%20eq%20%27{System.Uri.EscapeDataString(userId)}%27&$select=id,displayName,userPrincipalName";
                var response = client.GetAsync(request).Result;
                if (response.IsSuccessStatusCode)
                {
                    var content = response.Content.ReadAsStringAsync().Result;

                    result = (JObject)JsonConvert.DeserializeObject(content);
                }
                else
                {
                    var content = response.Content.ReadAsStringAsync().Result;

                    result = new { type = "avatars", message = content };
                }
            }

            return result;
        }

        /// <summary>
        /// Requests the photo at size x size; for example, size 48 asks for photos/48x48/$value. A
        /// token failure gives 500 with the auth object as JSON. Success copies the status and
        /// content into a new message. A 404 becomes a 200 SVG avatar, and any other error returns
        /// only the status with no body.
        /// </summary>
        public static HttpResponseMessage GetUserPhoto(string userId, string initials=null, int? size=48)
        {
            if (TryGetToken(out var token, out var fail) == false)
                return new HttpResponseMessage() {
                    StatusCode = HttpStatusCode.InternalServerError,
                    Content = new StringContent(JsonConvert.SerializeObject(fail)),
                };

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                var uri = $"{GraphBaseUrl}users/{userId}/photos/{size}x{size}/$value";
                var response = client.GetAsync(uri).Result;
                if (response.IsSuccessStatusCode)
                {
                    // Only the content is carried over; the other headers of the Graph reply are
                    // not copied.
                    return new HttpResponseMessage(response.StatusCode) {
                        Content = response.Content
                    };
                }
                else
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        // The Graph response object itself is rewritten and handed back rather
                        // than a new one.
                        UpdateDefaultAvatarResponse(response, initials, size);
                        return response;
                    }
                    else
                    {
                        return new HttpResponseMessage(response.StatusCode);
                    }
                }
            }
        }
        /// <summary>
        /// Changes the passed response in place and returns the same instance, with status 200 and
        /// UTF-8 image/svg+xml content.
        /// </summary>
        public static HttpResponseMessage UpdateDefaultAvatarResponse(HttpResponseMessage response, string initials = null, int? size = 48)
        {
            var svg = GenerateDefaultAvatar(initials, 48);    // fix size so smaller one is crisp
            response.StatusCode = System.Net.HttpStatusCode.OK;
            response.Content = new StringContent(svg, System.Text.Encoding.UTF8, "image/svg+xml");
            return response;
        }

        /// <summary>
        /// Unlike UpdateDefaultAvatarResponse, this builds a new 200 response and passes the
        /// requested size through.
        /// </summary>
        public static HttpResponseMessage GenerateDefaultAvatarResponse(string initials = null, int? size = 48)
        {
            var svg = GenerateDefaultAvatar(initials, size);
            var response = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(svg, Encoding.UTF8, "image/svg+xml")
            };
            return response;
        }

        /// <summary>
        /// size sets width and height while the drawing stays in a 38x38 viewBox, so it scales to
        /// any size. Null or empty initials give the fixed #CCCCCC placeholder below.
        /// </summary>
        public static string GenerateDefaultAvatar(string initials = null, int? size = 48)
        {
            if (!string.IsNullOrEmpty(initials))
            {
                var colorHex = GenerateRandomBackgroundColor(true);   // mono so all R, G, B are the same
                // Initials are HTML-encoded so characters such as < or & cannot break the SVG
                // markup; the text is drawn white, centred on the generated grey square.
                var svg = $"<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?>" +
                    $"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{size}\" height=\"{size}\" viewBox=\"0 0 38 38\">" +
                    $"<rect x=\"0\" y=\"0\" width=\"38\" height=\"38\" fill=\"{colorHex}\" />" +
                    $"<text x=\"50%\" y=\"54%\" dominant-baseline=\"middle\" text-anchor=\"middle\" fill=\"#FFFFFF\" font-family=\"HelveticaBold, Helvetica-Bold, Helvetica, Arial, sans-serif\" font-size=\"16\">" +
                    $"{WebUtility.HtmlEncode(initials)}" +
                    $"</text></svg>";

                return svg;
            }

            // Default image to use when user is not found or something exceptional is thrown.
            return $"<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?>" +
                $"<svg width=\"{size}\" height=\"{size}\" viewBox=\"0 0 38 38\" xmlns=\"http://www.w3.org/2000/svg\" fill=\"#CCCCCC\"><path d=\"M19,0A19,19,0,1,0,38,19,19,19,0,0,0,19,0ZM19,3.375A15.615,15.615,0,1,1,3.375,19,15.615,15.615,0,0,1,19,3.375Z\" />" +
                $"<path d=\"m 19,7.2100341 c -7.491056,-0.00215 -7.491056,11.7833579 0,11.7855109 7.486954,-0.0022 7.486954,-11.787662 0,-11.7855109 z m 0,1.4731885 c 2.106284,0 4.212568,1.4731904 4.212568,4.4195674 0,5.892752 -8.425135,5.892752 -8.425135,0 0,-2.946377 2.106283,-4.4195674 4.212567,-4.4195674 z M 11.979054,20.468734 c -1.551024,0 -2.8083783,1.319139 -2.8083783,2.946377 0,2.504421 1.1639413,4.376523 2.9893863,5.59927 2.077743,1.246756 4.447941,1.857938 6.839938,1.766674 2.391997,0.09126 4.759451,-0.519918 6.837194,-1.766674 1.825446,-1.222747 2.99213,-3.094849 2.99213,-5.59927 0,-1.627238 -1.257354,-2.946377 -2.808378,-2.946377 H 20.768948 17.23105 Z m 0,1.473188 h 6.17898 1.68393 6.178982 c 0.775512,0 1.404189,0.659569 1.404189,1.473189 0.0232,1.786477 -0.872924,3.449161 -2.344886,4.347634 -1.6049,0.951622 -3.401418,1.480379 -5.235542,1.547999 -5.63e-4,-0.0012 -0.0022,-0.0017 -0.0027,-0.0029 -0.280794,0.0074 -0.56117,0.0074 -0.841964,0 -0.184039,0.0075 -0.367656,0.0047 -0.551254,0.0029 -0.09728,-7.84e-4 -0.193448,-3.26e-4 -0.290712,-0.0029 -3.64e-4,7.47e-4 3.65e-4,0.0021 0,0.0029 -1.835091,-0.06718 -3.63257,-0.595894 -5.238283,-1.547999 -1.471962,-0.898473 -2.368083,-2.561157 -2.344886,-4.347634 0,-0.81362 0.628676,-1.473189 1.404189,-1.473189 z\" /></svg>";
        }

        /// <summary>
        /// Channels are drawn from 16 to 200: range is 265 - 64 - 16 = 185, and random.Next(185)
        /// gives 0..184. Colours are retried until the luminance is at least 0.2 and no greater
        /// than the foreground's. With the default white foreground (luminance about 1.0) and mono
        /// set, luminance is red/255, so red must be 51 or more. For example, red = 100 gives 0.392
        /// and #646464.
        /// </summary>
        public static string GenerateRandomBackgroundColor(bool mono = false, string foregroundColor = "#FFFFFF")
        {
            // Define the range of colors that are dark enough
            var minValue = 16;  // #00 -> #10
            var maxValue = 64;
            var range = 265 - maxValue - minValue;

            // Convert foreground color from hex to RGB
            byte fgRed = Convert.ToByte(foregroundColor.Substring(1, 2), 16);
            // foregroundColor must be #RRGGBB, since Substring and Convert.ToByte throw on shorter
            // or non-hex text.
            byte fgGreen = Convert.ToByte(foregroundColor.Substring(3, 2), 16);
            byte fgBlue = Convert.ToByte(foregroundColor.Substring(5, 2), 16);
            var fgLuminance = GetLuminance(fgRed, fgGreen, fgBlue);

            // A new Random is made on each call, and the loop below ends only once a colour passes
            // both luminance checks.
            var random = new Random();
            string hex;
            double bgLuminance;

            do
            {
                // Generate random values for red, green, and blue within the dark range
                int red = minValue + random.Next(range);
                int green = mono ? red : minValue + random.Next(range);
                int blue = mono ? red : minValue + random.Next(range);

                // Convert the RGB values to a hexadecimal color code
                hex = $"#{red:X2}{green:X2}{blue:X2}";

                // Calculate the luminance of the generated color
                bgLuminance = GetLuminance((byte)red, (byte)green, (byte)blue);

                // Ensure the background color contrasts sufficiently with the foreground
            } while (bgLuminance > fgLuminance || bgLuminance < 0.2);

            return hex;
        }

        /// <summary>
        /// The weights sum to 1, so white gives about 1.0, black gives 0, and any grey with all
        /// channels at v gives v/255.
        /// </summary>
        public static double GetLuminance(byte red, byte green, byte blue)
        {
            // Scale RGB to 0..1
            double r = red / 255.0;
            double g = green / 255.0;
            double b = blue / 255.0;

            // Calculate luminance
            return 0.2126 * r + 0.7152 * g + 0.0722 * b;
        }

        /// <summary>
        /// Supplies the product version sent in the User-Agent header of both HTTP clients.
        /// </summary>
        internal class AssemblyInfo
        {
            internal const string AssemblyFileVersion = "7.0.5.126";
        }
    }
}
