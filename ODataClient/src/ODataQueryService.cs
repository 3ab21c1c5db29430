namespace ODataClient
{
   /// \brief A wrapper class for making query requests against the OData server
   public unsafe class ODataQueryService
   {
      private OData.DataQueryService* m_DataQueryService;

      /// <summary>
      /// Keeps the given native pointer without copying it; this class never frees it.
      /// </summary>
      internal ODataQueryService(OData.DataQueryService* queryserver)
      {
         m_DataQueryService = queryserver;
      }

      /// \brief Sets the $filter of the query and returns the query
      public ODataQueryService Filter(string filter)
      {
         NativeMethods.Filter(m_DataQueryService, filter);
         return this;
      }

      /// \brief Runs the query; the result holds the rows
      public ODataObject Execute()
      {
         return ODataObject.Take(NativeMethods.Execute(m_DataQueryService));
      }
   }
}
