using System;

namespace ODataClient
{
   public unsafe class ODataContext : IDisposable
   {
      private OData.ObjectContext* m_ObjectContext;

      /// <summary>
      /// Destroys the native context before freeing its memory, and clears the field so a repeated
      /// call does nothing.
      /// </summary>
      private void Release()
      {
         OData.ObjectContext* context = m_ObjectContext;
         if (context != null)
         {
            NativeMethods.DestroyObjectContext(context);
            NativeMethods.Delete(context);
         }
         m_ObjectContext = null;
      }

      /// <summary>
      /// Hands out the native pointer without ownership; it is null once disposed.
      /// </summary>
      internal OData.ObjectContext* GetCurrentODataContext()
      {
         return m_ObjectContext;
      }

      private void Cleanup()
      {
         OData.ObjectContext* context = m_ObjectContext;
         if (context != null)
         {
            NativeMethods.DestroyObjectContext(context);
            NativeMethods.Delete(context);
         }
         m_ObjectContext = null;
      }

      protected virtual void Dispose(bool disposing)
      {
         if (disposing)
         {
            Cleanup();
         }
         else
         {
            Release();
         }
      }

      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }
}
