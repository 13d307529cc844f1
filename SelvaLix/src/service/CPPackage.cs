// Written for this build: the customer-portal package that CPConfiguration builds from the
// register server's answer and offers in its package list.
namespace SelvaLix.service
{
    public class CPPackage
    {
        public string Packagename { get; set; } = "";
        public int NoOfUsers { get; set; }
        public int Resultcode { get; set; }
        public bool Orderable { get; set; }
        public string Articlenumber { get; set; } = "";
    }
}
