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

      /// <summary>
      /// Wraps a native object that the caller hands over: the wrapper holds a copy, and the given
      /// object is destroyed and freed.
      /// </summary>
      internal static ODataObject Take(OData.OObject* obj)
      {
         try
         {
            return new ODataObject(obj);
         }
         finally
         {
            NativeMethods.DestroyObject(obj);
            NativeMethods.Delete(obj);
         }
      }

      /// \brief Number of values in a collection
      public int Count()
      {
         return NativeMethods.Count(m_ODataObject);
      }

      /// \brief The value at the given index of a collection
      public ODataObject Get(int index)
      {
         return Take(NativeMethods.Get(m_ODataObject, index));
      }

      /// \brief The named property of an entity
      public ODataObject GetProperty(string name)
      {
         return Take(NativeMethods.GetProperty(m_ODataObject, name));
      }

      /// \brief Sets the named property of an entity; SaveChanges of its context sends it
      public void SetProperty(string name, string value)
      {
         NativeMethods.SetProperty(m_ODataObject, name, value);
      }

      /// \brief The text of the value
      public override string ToString()
      {
         return NativeMethods.ToString(m_ODataObject);
      }

      /// \brief The value as an integer
      public int ToInt()
      {
         return NativeMethods.ToInt(m_ODataObject);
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
