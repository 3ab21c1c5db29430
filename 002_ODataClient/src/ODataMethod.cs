using System;

namespace ODataClient
{
   public unsafe class ODataMethod : IDisposable
   {
      private OData.OMethod* m_oMethod;

      /// <summary>
      /// Frees the native block without a destroy call, then clears the field so the wrapper no
      /// longer refers to it.
      /// </summary>
      private void Release()
      {
         NativeMethods.Delete(m_oMethod);
         m_oMethod = null;
      }

      /// \brief Constructor for a new OData Method
      public ODataMethod()
      {
         // Allocates 4 bytes and zero-initialises them when allocation succeeds.
         OData.OMethod* method = (OData.OMethod*)NativeMethods.New(4u);
         if (method != null)
         {
            *method = default(OData.OMethod);
         }
         m_oMethod = method;
      }

      private void Cleanup()
      {
         NativeMethods.Delete(m_oMethod);
         m_oMethod = null;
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
