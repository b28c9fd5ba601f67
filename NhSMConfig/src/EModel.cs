namespace NhSMConfig
{
    /// <summary>
    /// Volume bar models, sent to the launcher as their number by SetBarModel. Parameters.BarModel
    /// has no initialiser, so the zero value, Radar, is the default; None comes last.
    /// </summary>
    public enum EModel
    {
        kModel_Radar = 0,
        kModel_Diamond,
        kModel_Triangle,
        kModel_Line,
        kModel_None
    }
}
