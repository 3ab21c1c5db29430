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

      /// <summary>
      /// A method bound to the given function of the context's service.
      /// </summary>
      internal ODataMethod(ODataContext context, string function) : this()
      {
         if (m_oMethod != null)
         {
            NativeMethods.CreateMethod(m_oMethod, context.GetCurrentODataContext(), function);
         }
      }

      /// \brief Adds a parameter to the call and returns the method
      public ODataMethod WithParameter(string name, string value)
      {
         NativeMethods.WithParameter(m_oMethod, name, value);
         return this;
      }

      /// \brief Calls the function; the result holds the values it returned
      public ODataObject Execute()
      {
         return ODataObject.Take(NativeMethods.Execute(m_oMethod));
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
