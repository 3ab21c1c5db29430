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
   }
}
