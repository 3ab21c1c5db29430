using System;

namespace ODataClient
{
   public unsafe partial class SingleSignOn : IDisposable
   {
      private SSOlogin* m_SSOlogin;
      private OData.ObjectContext* m_context;

      /// \brief Login into the IdP and authenticate against the SingleSignOn Url
      public bool LogIn()
      {
         // Returns false rather than calling native code when no native login object is held.
         if (m_SSOlogin != null)
            return NativeMethods.LogIn(m_SSOlogin);
         else
            return false;
      }

      protected virtual void Dispose(bool disposing)
      {
         // Cleanup runs only on an explicit Dispose.
         if (disposing)
         {
            Cleanup();
         }
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }
}
