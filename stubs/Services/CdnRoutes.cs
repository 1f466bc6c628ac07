// Stand-in for the game's content delivery network: its asset bundles, their manifest and the images it hosts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace StandIn.Services
{
    /// <summary>
    /// Routes "cdn/": the server holds files by path (Put), laid out as the game's Resources are; each
    /// top-level folder is an asset bundle. "cdn/manifest" answers {"bundles": [folder names]};
    /// "cdn/&lt;bundle&gt;" answers the bundle as one JSON object from asset name (the file's path in the
    /// folder without its extension) to the asset: a .json file's JSON, any other file's text;
    /// "cdn/&lt;file path&gt;" answers that file as it is (e.g. an image). Files under "content/" are the
    /// game's content files ("content/&lt;group&gt;/&lt;file&gt;", not a bundle): the manifest lists them
    /// too, as "files": ["&lt;group&gt;/&lt;file&gt;"]. Anything else is 404.
    /// </summary>
    public class CdnRoutes : IRouteGroup
    {
        private const string Prefix = "cdn/";
        private const string Content = "content";
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

        public void Put(string path, byte[] content)
        {
            files[path.Trim('/')] = content;
        }

        public void Put(string path, string text)
        {
            Put(path, Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Puts every file under the folder at its path in the folder.
        /// </summary>
        public void PutFolder(string folder)
        {
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            {
                Put(Path.GetRelativePath(folder, file).Replace(Path.DirectorySeparatorChar, '/'), File.ReadAllBytes(file));
            }
        }

        public void Remove(string path)
        {
            files.Remove(path.Trim('/'));
        }

        public ServiceResponse Handle(ServiceRequest request)
        {
            if (!request.Path.StartsWith(Prefix, StringComparison.Ordinal))
            {
                return null;
            }
            string path = request.Path.Substring(Prefix.Length).Trim('/');
            byte[] content;
            if (files.TryGetValue(path, out content))
            {
                return ServiceResponse.Data(path.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "application/octet-stream", content);
            }
            List<string> bundles = files.Keys.Where(f => f.Contains('/')).Select(f => f.Substring(0, f.IndexOf('/'))).Where(b => b != Content).Distinct().ToList();
            if (path == "manifest")
            {
                List<string> contentFiles = files.Keys.Where(f => f.StartsWith(Content + "/", StringComparison.Ordinal)).Select(f => f.Substring(Content.Length + 1)).ToList();
                return ServiceResponse.Json(new Dictionary<string, object> { { "bundles", bundles }, { "files", contentFiles } });
            }
            if (bundles.Contains(path))
            {
                return Bundle(path);
            }
            return ServiceResponse.Error(404, "not_found", "The CDN holds no " + path);
        }

        private ServiceResponse Bundle(string bundle)
        {
            var json = new StringBuilder("{");
            foreach (KeyValuePair<string, byte[]> file in files.Where(f => f.Key.StartsWith(bundle + "/", StringComparison.Ordinal)))
            {
                string name = file.Key.Substring(bundle.Length + 1);
                int dot = name.LastIndexOf('.');
                string extension = dot > name.LastIndexOf('/') && dot >= 0 ? name.Substring(dot) : "";
                string text = Encoding.UTF8.GetString(file.Value);
                json.Append(json.Length > 1 ? "," : "").Append(JsonSerializer.Serialize(name.Substring(0, name.Length - extension.Length))).Append(':');
                json.Append(extension == ".json" ? text : JsonSerializer.Serialize(text));
            }
            return new ServiceResponse(200, "application/json", json.Append('}').ToString());
        }
    }
}
