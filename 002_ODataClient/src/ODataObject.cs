using System;

namespace ODataClient
{
   public unsafe class ODataObject : IDisposable
   {
      private OData.OObject* m_ODataObject;

      private void Release()
      {
         OData.OObject* obj = m_ODataObject;
         if (obj != null)
         {
            NativeMethods.DestroyObject(obj);
            NativeMethods.Delete(obj);
         }
         m_ODataObject = null;
      }

      /// \brief Constructor for a new OData object
      public ODataObject()
      {
         // Allocates a 4-byte native block and zeroes it; if allocation returns null, the wrapper
         // holds null.
         OData.OObject* obj = (OData.OObject*)NativeMethods.New(4u);
         if (obj != null)
         {
            *obj = default(OData.OObject);
         }
         m_ODataObject = obj;
      }

      /// <summary>
      /// Copies the given native object instead of taking it, so the caller keeps ownership of obj.
      /// </summary>
      internal ODataObject(OData.OObject* obj)
      {
         OData.OObject* copy = (OData.OObject*)NativeMethods.New(4u);
         if (copy != null)
         {
            try
            {
               copy = NativeMethods.CopyObject(copy, obj);
            }
            catch
            {
               // Frees the new block if copying throws, so the allocation is not left unowned
               // before rethrowing.
               NativeMethods.Delete(copy);
               throw;
            }
         }
         m_ODataObject = copy;
      }

      internal OData.OObject* GetCurrentObject()
      {
         return m_ODataObject;
      }

      private void Cleanup()
      {
         OData.OObject* obj = m_ODataObject;
         if (obj != null)
         {
            NativeMethods.DestroyObject(obj);
            NativeMethods.Delete(obj);
         }
         m_ODataObject = null;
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
