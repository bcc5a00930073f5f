namespace RenvaNex
{
    //XPRINTER
    public enum StatusScontrino
    {

        /// <summary>
        /// Explicit values keep each state's number fixed even if members are reordered or new ones
        /// are inserted.
        /// </summary>
        OFF = 0, //pre off Stato ricevutaNonFiscale=0
        TRANSAZIONI = 1,     //Stato stTransazioni       =1,
        PAGAMENTI = 2,       //Stato stPagamenti         =2,
        RESTO = 3,           //Stato stResto             =3,
        RIGHE_FISSE = 4,     //Stato stRigheFisse        =4,
        CHIUSURA_SCONTRINO = 5, //Stato stChiusuraScontrino    =5,
        MESSAGI_DI_CORTESIA = 6, //Stato stmessaggiDiCortesia   =6,
        ESPULSIONE = 7,            //Stato stEspulsione        =7,
        SCONTRINO_NF = 8           //Stato stScontrinoNF
    }
}
