namespace Ozeki.VoIP
{
   /// <summary> Predefined, named DTMF events used to identify the DTMF signals of a telephone keypad. </summary>
   public enum DtmfNamedEvents
    {
        /// <summary> DTMF signal 0 </summary>
        Dtmf0 = 0,
        /// <summary> DTMF signal 1 </summary>
        Dtmf1 = 1,
        /// <summary> DTMF signal 2 </summary>
        Dtmf2 = 2,
        /// <summary> DTMF signal 3 </summary>
        Dtmf3 = 3,
        /// <summary> DTMF signal 4 </summary>
        Dtmf4 = 4,
        /// <summary> DTMF signal 5 </summary>
        Dtmf5 = 5,
        /// <summary> DTMF signal 6 </summary>
        Dtmf6 = 6,
        /// <summary> DTMF signal 7 </summary>
        Dtmf7 = 7,
        /// <summary> DTMF signal 8 </summary>
        Dtmf8 = 8,
        /// <summary> DTMF signal 9 </summary>
        Dtmf9 = 9,
        /// <summary> DTMF signal * </summary>
        DtmfStar = 10, // *
        /// <summary> DTMF signal # </summary>
        DtmfHashMark = 11, // #
        /// <summary> DTMF signal A </summary>
        DtmfA = 12,
        /// <summary> DTMF signal B </summary>
        DtmfB = 13,
        /// <summary> DTMF signal C </summary>
        DtmfC = 14,
        /// <summary> DTMF signal D </summary>
        DtmfD = 15
    }
}
