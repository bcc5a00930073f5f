/*
 * One parsed sale line; Qt stays 0 when the command omits the quantity.
 */
namespace RenvaNex
{
    public class MidedexRigaScontrino
    {
        public string Descrizione { get; set; }
        public decimal Qt { get; set; }
        public decimal Importo { get; set; }
        public int Dept { get; set; }
        public int Iva { get; set; }
    }
}
