// Stand-in for the native OData client library: the state that stands behind each native block.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ODataClient
{
   /// The service a context talks to, the query services it owns and the rows changed since the
   /// last SaveChanges.
   internal class NativeContext
   {
      public string Service;
      public List<System.IntPtr> QueryServices = new List<System.IntPtr>();
      public List<NativeChange> Changes = new List<NativeChange>();
   }

   /// One changed row and the properties to send for it.
   internal class NativeChange
   {
      public string EntitySet;
      public JObject Row;
      public JObject Patch = new JObject();
   }

   /// A JSON value read from the service, with the entity set it came from.
   internal class NativeObject
   {
      public NativeContext Context;
      public string EntitySet;
      public JToken Value;
   }

   /// A query against one entity set, with its filter.
   internal class NativeQuery
   {
      public NativeContext Context;
      public string EntitySet;
      public string Filter;
   }

   /// A service function call with its parameters in order.
   internal class NativeMethod
   {
      public NativeContext Context;
      public string Function;
      public List<KeyValuePair<string, string>> Parameters = new List<KeyValuePair<string, string>>();
   }
}
