/*
 * Payment data: the amount, already converted from cents, and the tender number.
 */
namespace RenvaNex
{
    public class MidedexPagamento
    {
        public decimal Importo { get; set; }    
        public int Tender { get; set; }
    }
}
