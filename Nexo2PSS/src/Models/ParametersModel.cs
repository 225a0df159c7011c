/*
 * Flat settings object persisted by ParameterHelper. ExportDirectory is stored both in the
 * registry and in the JSON, and every other property is stored only in the database JSON.
 */
namespace Nexo2PSS.Models
{
    public class ParametersModel
    {
        public string   ExportDirectory         {get;set;}
        public string   DocumentType            {get;set;}
        public string   AliasPSS                {get;set;}
        public bool     LongDocumentNumber      {get;set;}
        public string   PriceType               {get;set;}
        public string   KlientSymbol            {get;set;}
        public bool     NotActiveProducts       {get;set;}
        public bool     NotInStockProducts      {get;set;}

    }
}
