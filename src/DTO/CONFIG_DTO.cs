/*
 * Company settings and service credentials. The simulator uses EMPCNPJ and CRT, which must parse
 * as an integer, for its header, and IMDUSER and IMDPASS for the call.
 */
namespace SincImendes.DTO
{
    public class CONFIG_DTO
    {
        public int EMPCOD { get; set; }
        public string IMDUSER { get; set; }
        public string EMPCNPJ { get; set; }
        public string IMDPASS { get; set; }
        public string CRT { get; set; }
        public string regexpimd { get; set; }
        public string regtribimd { get; set; }
        public string contriimd { get; set; }
        public string CNAE { get; set; }
        public string EMPNOM { get; set; }
    }
}
