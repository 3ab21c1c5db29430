using System;

namespace ODataClient
{
   public unsafe class ODataContext : IDisposable
   {
      private OData.ObjectContext* m_ObjectContext;

      /// \brief Constructor for a new context on the service at the given address
      public ODataContext(Uri service, string version)
      {
         OData.ObjectContext* context = (OData.ObjectContext*)NativeMethods.New(4u);
         if (context != null)
         {
            try
            {
               NativeMethods.CreateObjectContext(context, service.ToString(), version);
            }
            catch
            {
               NativeMethods.Delete(context);
               throw;
            }
         }
         m_ObjectContext = context;
      }

      /// \brief Reads the service document
      public void Initialize()
      {
         NativeMethods.Initialize(m_ObjectContext);
      }

      /// \brief A query on the given entity set; the context owns it
      public ODataQueryService QueryService(string entitySet)
      {
         return new ODataQueryService(NativeMethods.QueryService(m_ObjectContext, entitySet));
      }

      /// \brief A call of the given service function
      public ODataMethod Call(string function)
      {
         return new ODataMethod(this, function);
      }

      /// \brief Sends the properties set on rows of this context since the last save
      public void SaveChanges()
      {
         NativeMethods.SaveChanges(m_ObjectContext);
      }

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
