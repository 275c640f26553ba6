// Stands in for UnityEngine.WWW: there is no network here, so every request answers with an error.
using System;

namespace UnityEngine
{
    public sealed class WWW : IDisposable
    {
        public WWW(string url)
        {
            error = "No network to fetch " + url;
        }

        public string error { get; private set; }

        public Texture2D texture
        {
            get { return null; }
        }

        public void Dispose()
        {
        }
    }
}
