/*
 * Signs in to the service of an ODataContext with a native single sign-on login, which is
 * allocated and bound to that context's native pointer on construction, used by LogIn and freed by
 * Dispose.
 */
using System;

namespace ODataClient
{
   public unsafe partial class SingleSignOn : IDisposable
   {
      private SSOlogin* m_SSOlogin;
      /// <summary>
      /// Borrowed from the ODataContext; Cleanup only clears it, so the native context stays owned
      /// by that wrapper.
      /// </summary>
      private OData.ObjectContext* m_context;

      /// \brief Constructor for a sign-in on the context's service
      public SingleSignOn(ODataContext context)
      {
         m_context = context.GetCurrentODataContext();
         SSOlogin* login = (SSOlogin*)NativeMethods.New(4u);
         if (login != null)
         {
            NativeMethods.CreateSSOlogin(login, m_context);
         }
         m_SSOlogin = login;
      }

      private void Cleanup()
      {
         NativeMethods.Delete(m_SSOlogin);
         m_SSOlogin = null;
         m_context = null;
      }

      /// \brief Login into the IdP and authenticate against the SingleSignOn Url
      public bool LogIn()
      {
         // If allocation failed, the login is null, so LogIn returns false without calling native
         // code.
         if (m_SSOlogin != null)
            return NativeMethods.LogIn(m_SSOlogin);
         else
            return false;
      }

      protected virtual void Dispose(bool disposing)
      {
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
