// Stands in for UnityEngine.Resources: every asset is a blank placeholder named by its path.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> Loaded = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            Object asset;
            if (!Loaded.TryGetValue(path, out asset))
            {
                asset = (Object)Activator.CreateInstance(typeof(T), true);
                asset.name = path;
                Loaded[path] = asset;
            }
            return (T)asset;
        }
    }
}
