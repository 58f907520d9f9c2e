namespace Seldeza.Mandatos.SessionNet
{
    using System;
    using System.Net;
    using System.Windows.Forms;

    /// <summary>
    /// Extension methods for HTML document
    /// </summary>
    public static class HtmlDocumentExtension
    {
        /// <summary>
        /// Retrieves a <see cref="CookieContainer"/> containing all the cookies
        /// for the supplied <see cref="HtmlDocument"/>.
        /// </summary>
        /// <param name="htmlDocument"><see cref="HtmlDocument"/> containing the cookies to inspect.</param>
        /// <returns>CookieContainer containing all the cookies in HtmlDocument.</returns>
        public static CookieContainer GetCookieContainer(HtmlDocument htmlDocument)
        {
            // A null document gives null. Any other document gives a container, which is empty if
            // no cookies can be read.
            CookieContainer cookieContainer = null;

            if (htmlDocument != null)
            {
                cookieContainer = new CookieContainer();

                string allcookies = htmlDocument.Cookie;

                // Cookie may be null or empty (for example when cookie-blocking is enabled in the browser)
                if (allcookies == null)
                {
                    return cookieContainer;
                }

                string[] cookies = allcookies.Split(new[] { ';' });

                foreach (string cookie in cookies)
                {
                    // Split the allcookie into name and value
                    int i = cookie.IndexOf("=");
                    // Fragments without '=' are skipped.
                    if (i < 0)
                    {
                        continue;
                    }

                    string name = cookie.Substring(0, i).Trim();
                    // Only the name is trimmed, and the value is everything after the first '='.
                    // So "k=a=b" yields name "k" and value "a=b".
                    string value = cookie.Substring(i + 1);

                    Cookie ck = new Cookie(name, value, null, htmlDocument.Domain);

                    try
                    {
                        // A cookie the container rejects is dropped on its own, so the remaining
                        // cookies are still added.
                        cookieContainer.Add(ck);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return cookieContainer;
        }
    }
}
