// Stand-in for the cloud data store the game's Parse-style client (src/ZParse*) reads and writes: rows by class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace StandIn.Services
{
    /// <summary>
    /// Routes under "parse/classes/{Class}": GET (optional "where": a JSON object of field
    /// equalities) answers {"results": [rows]}, POST adds a row (201 {"objectId", "createdAt"}),
    /// PUT ".../{objectId}" merges fields into a row ({"updatedAt"}). Rows live in memory; a test
    /// may seed them with Add, the Player from a seed file (Seed) and a file they are kept in (KeepIn).
    /// </summary>
    public class ParseRoutes : IRouteGroup
    {
        private const string Prefix = "parse/classes/";
        private readonly Dictionary<string, List<Dictionary<string, object>>> classes = new Dictionary<string, List<Dictionary<string, object>>>();
        private int nextId = 1;
        private string keptIn;

        /// <summary>
        /// Starts with the rows of the ParseSeed.json shipped with the server ({"Class": [rows]}).
        /// </summary>
        public ParseRoutes()
        {
            using (Stream stream = typeof(ParseRoutes).Assembly.GetManifestResourceStream("StandIn.Services.ParseSeed.json"))
            {
                if (stream != null)
                {
                    Seed(new StreamReader(stream).ReadToEnd());
                }
            }
        }

        /// <summary>
        /// Adds the rows of a seed's JSON text ({"Class": [rows]}).
        /// </summary>
        public void Seed(string json)
        {
            var seed = JsonText.Parse(json) as Dictionary<string, object>;
            if (seed != null)
            {
                foreach (var rows in seed)
                {
                    foreach (object row in (List<object>)rows.Value)
                    {
                        Add(rows.Key, (Dictionary<string, object>)row);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps every row in the file: the rows it holds take the place of the present ones, and
        /// each change is written to it.
        /// </summary>
        public void KeepIn(string file)
        {
            keptIn = file;
            var kept = File.Exists(file) ? JsonText.Parse(File.ReadAllText(file)) as Dictionary<string, object> : null;
            if (kept == null)
            {
                return;
            }
            classes.Clear();
            foreach (var rows in kept)
            {
                foreach (Dictionary<string, object> row in (List<object>)rows.Value)
                {
                    Rows(rows.Key).Add(row);
                    nextId = Math.Max(nextId, int.Parse(((string)row["objectId"]).Substring(1), CultureInfo.InvariantCulture) + 1);
                }
            }
        }

        /// <summary>
        /// The rows of a class (empty when none).
        /// </summary>
        public List<Dictionary<string, object>> Rows(string className)
        {
            List<Dictionary<string, object>> rows;
            if (!classes.TryGetValue(className, out rows))
            {
                rows = new List<Dictionary<string, object>>();
                classes[className] = rows;
            }
            return rows;
        }

        /// <summary>
        /// Adds a row and returns its objectId.
        /// </summary>
        public string Add(string className, Dictionary<string, object> fields)
        {
            var row = new Dictionary<string, object>(fields);
            string now = Now();
            row["objectId"] = "o" + (nextId++).ToString(CultureInfo.InvariantCulture);
            row["createdAt"] = now;
            row["updatedAt"] = now;
            Rows(className).Add(row);
            return (string)row["objectId"];
        }

        public ServiceResponse Handle(ServiceRequest request)
        {
            if (!request.Path.StartsWith(Prefix, StringComparison.Ordinal))
            {
                return null;
            }
            string[] parts = request.Path.Substring(Prefix.Length).Split('/');
            string className = parts[0];
            if (parts.Length == 1 && request.Method == "GET")
            {
                return Query(className, request);
            }
            if (parts.Length == 1 && request.Method == "POST")
            {
                string objectId = Add(className, request.JsonObject);
                request.Note = "row " + objectId + " added";
                var created = Rows(className).Find(r => (string)r["objectId"] == objectId);
                Keep();
                return new ServiceResponse(201, "application/json", JsonText.Write(new Dictionary<string, object> { { "objectId", objectId }, { "createdAt", created["createdAt"] } }));
            }
            if (parts.Length == 2 && request.Method == "PUT")
            {
                var row = Rows(className).Find(r => (string)r["objectId"] == parts[1]);
                if (row == null)
                {
                    return ServiceResponse.Error(404, "101", "object not found for update");
                }
                foreach (var field in request.JsonObject)
                {
                    row[field.Key] = field.Value;
                }
                row["updatedAt"] = Now();
                request.Note = "row " + parts[1] + " updated (" + string.Join(", ", request.JsonObject.Keys) + ")";
                Keep();
                return ServiceResponse.Json(new Dictionary<string, object> { { "updatedAt", row["updatedAt"] } });
            }
            return null;
        }

        private ServiceResponse Query(string className, ServiceRequest request)
        {
            string whereText;
            var where = request.Query.TryGetValue("where", out whereText) ? JsonText.Parse(whereText) as Dictionary<string, object> : null;
            var results = new List<object>();
            foreach (var row in Rows(className))
            {
                if (where == null || Matches(row, where))
                {
                    results.Add(row);
                }
            }
            request.Note = results.Count + (results.Count == 1 ? " row" : " rows");
            return ServiceResponse.Json(new Dictionary<string, object> { { "results", results } });
        }

        private static bool Matches(Dictionary<string, object> row, Dictionary<string, object> where)
        {
            foreach (var condition in where)
            {
                object value;
                if (!row.TryGetValue(condition.Key, out value) || !Same(value, condition.Value))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool Same(object a, object b)
        {
            if ((a is long || a is double) && (b is long || b is double))
            {
                return Convert.ToDouble(a, CultureInfo.InvariantCulture) == Convert.ToDouble(b, CultureInfo.InvariantCulture);
            }
            return Equals(a, b);
        }

        private void Keep()
        {
            if (keptIn != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(keptIn));
                File.WriteAllText(keptIn, JsonText.Write(classes));
            }
        }

        private static string Now()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
        }
    }
}
