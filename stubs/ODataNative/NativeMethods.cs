// Stand-in for the native OData client library. A block from New is the key of the managed object
// behind it (NativeState.cs); the service is spoken to as JSON over HTTP.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ODataClient
{
   internal static unsafe class NativeMethods
   {
      private static readonly Dictionary<IntPtr, object> s_blocks = new Dictionary<IntPtr, object>();

      public static void* New(uint size)
      {
         return Marshal.AllocHGlobal((int)size).ToPointer();
      }

      public static void Delete(void* block)
      {
         if (block != null)
         {
            Forget(block);
            Marshal.FreeHGlobal(new IntPtr(block));
         }
      }

      public static void DestroyObjectContext(OData.ObjectContext* context)
      {
         NativeContext state = Find<NativeContext>(context);
         foreach (IntPtr query in state.QueryServices)
         {
            Delete(query.ToPointer());
         }
         Forget(context);
      }

      public static void DestroyObject(OData.OObject* obj)
      {
         Forget(obj);
      }

      public static OData.OObject* CopyObject(OData.OObject* copy, OData.OObject* obj)
      {
         Keep(copy, Find<NativeObject>(obj));
         return copy;
      }

      public static void CreateObjectContext(OData.ObjectContext* context, string service, string version)
      {
         NativeContext state = new NativeContext();
         state.Service = service.TrimEnd('/');
         Keep(context, state);
      }

      /// Reads the service document.
      public static void Initialize(OData.ObjectContext* context)
      {
         Send("GET", Find<NativeContext>(context).Service + "/", null);
      }

      /// The query service belongs to the context and is freed with it.
      public static OData.DataQueryService* QueryService(OData.ObjectContext* context, string entitySet)
      {
         NativeContext state = Find<NativeContext>(context);
         NativeQuery query = new NativeQuery();
         query.Context = state;
         query.EntitySet = entitySet;
         OData.DataQueryService* block = (OData.DataQueryService*)New(4u);
         Keep(block, query);
         state.QueryServices.Add(new IntPtr(block));
         return block;
      }

      public static void Filter(OData.DataQueryService* queryService, string filter)
      {
         Find<NativeQuery>(queryService).Filter = filter;
      }

      /// Returns a new block that the caller frees.
      public static OData.OObject* Execute(OData.DataQueryService* queryService)
      {
         NativeQuery query = Find<NativeQuery>(queryService);
         string url = query.Context.Service + "/" + query.EntitySet;
         if (query.Filter != null)
         {
            url += "?$filter=" + Uri.EscapeDataString(query.Filter);
         }
         return NewObject(query.Context, query.EntitySet, Send("GET", url, null)["value"]);
      }

      public static void CreateMethod(OData.OMethod* method, OData.ObjectContext* context, string function)
      {
         NativeMethod state = new NativeMethod();
         state.Context = Find<NativeContext>(context);
         state.Function = function;
         Keep(method, state);
      }

      public static void WithParameter(OData.OMethod* method, string name, string value)
      {
         Find<NativeMethod>(method).Parameters.Add(new KeyValuePair<string, string>(name, value));
      }

      /// Returns a new block that the caller frees.
      public static OData.OObject* Execute(OData.OMethod* method)
      {
         NativeMethod state = Find<NativeMethod>(method);
         StringBuilder url = new StringBuilder(state.Context.Service + "/" + state.Function);
         for (int i = 0; i < state.Parameters.Count; i++)
         {
            url.Append(i == 0 ? "?" : "&");
            url.Append(Uri.EscapeDataString(state.Parameters[i].Key)).Append('=');
            url.Append(Uri.EscapeDataString("'" + state.Parameters[i].Value.Replace("'", "''") + "'"));
         }
         return NewObject(state.Context, null, Send("GET", url.ToString(), null)["value"]);
      }

      /// Sends each changed row's properties, then forgets them.
      public static void SaveChanges(OData.ObjectContext* context)
      {
         NativeContext state = Find<NativeContext>(context);
         foreach (NativeChange change in state.Changes.ToArray())
         {
            string url = state.Service + "/" + change.EntitySet + "(" + change.Row["ID"] + ")";
            Send("PATCH", url, change.Patch);
            state.Changes.Remove(change);
         }
      }

      public static int Count(OData.OObject* obj)
      {
         return ((JArray)Find<NativeObject>(obj).Value).Count;
      }

      /// Returns a new block that the caller frees.
      public static OData.OObject* Get(OData.OObject* obj, int index)
      {
         NativeObject state = Find<NativeObject>(obj);
         return NewObject(state.Context, state.EntitySet, ((JArray)state.Value)[index]);
      }

      /// Returns a new block that the caller frees.
      public static OData.OObject* GetProperty(OData.OObject* obj, string name)
      {
         NativeObject state = Find<NativeObject>(obj);
         return NewObject(state.Context, null, ((JObject)state.Value)[name]);
      }

      /// Sets the value on the row and marks it as changed in its context.
      public static void SetProperty(OData.OObject* obj, string name, string value)
      {
         NativeObject state = Find<NativeObject>(obj);
         JObject row = (JObject)state.Value;
         row[name] = value;
         NativeChange change = state.Context.Changes.Find(c => c.Row == row);
         if (change == null)
         {
            change = new NativeChange();
            change.EntitySet = state.EntitySet;
            change.Row = row;
            state.Context.Changes.Add(change);
         }
         change.Patch[name] = value;
      }

      public static string ToString(OData.OObject* obj)
      {
         JToken value = Find<NativeObject>(obj).Value;
         if (value is JValue)
         {
            return Convert.ToString(((JValue)value).Value, CultureInfo.InvariantCulture);
         }
         return value == null ? null : value.ToString(Formatting.None);
      }

      public static int ToInt(OData.OObject* obj)
      {
         return Find<NativeObject>(obj).Value.Value<int>();
      }

      public static void CreateSSOlogin(SSOlogin* login, OData.ObjectContext* context)
      {
         Keep(login, Find<NativeContext>(context));
      }

      /// True once the login holds a context.
      public static bool LogIn(SSOlogin* login)
      {
         lock (s_blocks)
         {
            return s_blocks.ContainsKey(new IntPtr(login));
         }
      }

      private static OData.OObject* NewObject(NativeContext context, string entitySet, JToken value)
      {
         NativeObject state = new NativeObject();
         state.Context = context;
         state.EntitySet = entitySet;
         state.Value = value;
         OData.OObject* block = (OData.OObject*)New(4u);
         Keep(block, state);
         return block;
      }

      private static void Keep(void* block, object state)
      {
         lock (s_blocks)
         {
            s_blocks[new IntPtr(block)] = state;
         }
      }

      private static void Forget(void* block)
      {
         lock (s_blocks)
         {
            s_blocks.Remove(new IntPtr(block));
         }
      }

      private static T Find<T>(void* block) where T : class
      {
         lock (s_blocks)
         {
            return (T)s_blocks[new IntPtr(block)];
         }
      }

      /// An answer that is not 2xx throws ODataException with its body and status.
      private static JToken Send(string method, string url, JObject body)
      {
         HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
         request.Method = method;
         request.Accept = "application/json";
         if (body != null)
         {
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
            request.ContentType = "application/json";
            request.ContentLength = bytes.Length;
            using (Stream stream = request.GetRequestStream())
            {
               stream.Write(bytes, 0, bytes.Length);
            }
         }
         try
         {
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
               string text = ReadBody(response);
               return text.Length == 0 ? null : JToken.Parse(text);
            }
         }
         catch (WebException ex)
         {
            HttpWebResponse response = ex.Response as HttpWebResponse;
            if (response == null)
            {
               throw;
            }
            using (response)
            {
               throw new ODataException(ReadBody(response), "", 0, (int)response.StatusCode);
            }
         }
      }

      private static string ReadBody(HttpWebResponse response)
      {
         using (StreamReader reader = new StreamReader(response.GetResponseStream()))
         {
            return reader.ReadToEnd();
         }
      }
   }
}
