// Stand-in for the SLD server: the OData service that tells a machine which extensions were
// deployed to it and keeps their installation status. It serves the rows of a JSON data file.
// Usage: mono SldServer.exe <port> <data.json>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class SldServer
{
    // One clause of a filter: "<path> eq <literal>" or "toupper(<path>) eq <literal>", the
    // clauses joined by " and ".
    private static readonly Regex s_clause = new Regex(
        @"\G(?:^|\s+and\s+)(?:(?<upper>toupper)\((?<path>[\w/]+)\)|(?<path>[\w/]+))\s+eq\s+" +
        @"(?:'(?<text>(?:[^']|'')*)'|(?<number>-?\d+))");

    private static readonly Regex s_entity = new Regex(@"^ExtensionInstallations\((?<id>\d+)\)$");

    private static JArray s_rows;

    public static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: SldServer.exe <port> <data.json>");
            return 2;
        }
        s_rows = (JArray)JObject.Parse(File.ReadAllText(args[1]))["ExtensionInstallations"];

        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        Console.WriteLine("listening on port " + args[0]);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            try
            {
                Serve(context.Request, context.Response);
            }
            catch (Exception ex)
            {
                Answer(context.Response, 500, ex.Message);
            }
        }
    }

    private static void Serve(HttpListenerRequest request, HttpListenerResponse response)
    {
        string path = request.Url.AbsolutePath;
        string resource = Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));

        if (request.HttpMethod == "GET" && resource.Length == 0)
        {
            JObject entitySet = new JObject(new JProperty("name", "ExtensionInstallations"),
                new JProperty("kind", "EntitySet"), new JProperty("url", "ExtensionInstallations"));
            Answer(response, 200, new JObject(new JProperty("value", new JArray(entitySet))));
        }
        else if (request.HttpMethod == "GET" && resource == "ExtensionInstallations")
        {
            // Filters here are limited to eq clauses joined by and. Any other OData filter
            // operator, such as ne, gt or or, gets a 400 answer, where an OData service would
            // evaluate it.
            List<Match> clauses = ParseFilter(request.QueryString["$filter"] ?? "");
            if (clauses == null)
            {
                Answer(response, 400, "unsupported filter");
                return;
            }
            JArray result = new JArray();
            foreach (JObject row in s_rows)
            {
                if (clauses.TrueForAll(clause => Meets(row, clause)))
                {
                    result.Add(row);
                }
            }
            Answer(response, 200, new JObject(new JProperty("value", result)));
        }
        else if (request.HttpMethod == "GET" && resource == "GetDeployedExtensionList")
        {
            string hostName = Unquote(request.QueryString["PresentationServerHostName"] ?? "''");
            JArray result = new JArray();
            foreach (JObject row in s_rows)
            {
                string rowHost = (string)row.SelectToken("PresentationServer.Machine.Hostname");
                if (string.Equals(rowHost, hostName, StringComparison.OrdinalIgnoreCase))
                {
                    result.Add(row.SelectToken("ExtensionDeployment.Extension"));
                }
            }
            Answer(response, 200, new JObject(new JProperty("value", result)));
        }
        else if (request.HttpMethod == "PATCH" && s_entity.IsMatch(resource))
        {
            int id = int.Parse(s_entity.Match(resource).Groups["id"].Value);
            JObject row = null;
            foreach (JObject candidate in s_rows)
            {
                if ((int)candidate["ID"] == id)
                {
                    row = candidate;
                }
            }
            if (row == null)
            {
                Answer(response, 404, "no row " + id);
                return;
            }
            JObject changes;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                changes = JObject.Parse(reader.ReadToEnd());
            }
            foreach (JProperty property in changes.Properties())
            {
                row[property.Name] = property.Value;
                Console.WriteLine("ExtensionInstallations(" + id + ") " + property.Name + "=" + property.Value);
            }
            Answer(response, 204, null);
        }
        else
        {
            Answer(response, 404, "no resource " + resource);
        }
    }

    /// <summary>
    /// The clauses of the filter, or null when it is not made of supported clauses only.
    /// </summary>
    private static List<Match> ParseFilter(string filter)
    {
        List<Match> clauses = new List<Match>();
        int position = 0;
        while (position < filter.Length)
        {
            Match clause = s_clause.Match(filter, position);
            if (!clause.Success || clause.Index != position)
            {
                return null;
            }
            clauses.Add(clause);
            position += clause.Length;
        }
        return clauses;
    }

    private static bool Meets(JObject row, Match clause)
    {
        JToken value = row;
        foreach (string step in clause.Groups["path"].Value.Split('/'))
        {
            value = value is JObject ? value[step] : null;
        }
        if (value == null || value.Type == JTokenType.Null)
        {
            return false;
        }
        if (clause.Groups["number"].Success)
        {
            return value.Type == JTokenType.Integer && (long)value == long.Parse(clause.Groups["number"].Value);
        }
        string text = value.ToString();
        if (clause.Groups["upper"].Success)
        {
            text = text.ToUpperInvariant();
        }
        return text == clause.Groups["text"].Value.Replace("''", "'");
    }

    private static string Unquote(string literal)
    {
        return literal.Length >= 2 && literal[0] == '\'' && literal[literal.Length - 1] == '\''
            ? literal.Substring(1, literal.Length - 2).Replace("''", "'")
            : literal;
    }

    private static void Answer(HttpListenerResponse response, int status, object body)
    {
        response.StatusCode = status;
        if (body != null)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body is JToken ? ((JToken)body).ToString(Formatting.None) : body.ToString());
            response.ContentType = body is JToken ? "application/json" : "text/plain";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
        response.Close();
    }
}
