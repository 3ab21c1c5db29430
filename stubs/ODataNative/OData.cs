// Stand-in for the native OData client library: the opaque types that the managed wrapper holds
// pointers to. Each block stands for a managed object that NativeMethods keeps behind it.
namespace ODataClient.OData
{
   internal struct ObjectContext { }

   internal struct OObject { }

   internal struct OMethod { }

   internal struct DataQueryService { }
}

namespace ODataClient
{
   /// Stand-in for the native sign-in to an identity provider; nothing is signed in.
   internal struct SSOlogin { }
}
