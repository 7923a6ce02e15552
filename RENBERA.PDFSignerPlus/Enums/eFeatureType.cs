namespace RENBERA.PDFSignerPlus.Enums
{
    public enum eFeatureType
    {
        MainHeader_ShowTabButtons,
        MainHeader_ShowButtons,
        MainWindow_HideTabs,
        NewValidationMode,
        LT_Signatures,
        DisableAddImage_PDFVisibleSignature,
        DisableCheckNewVersion,
        ValidationControl_ShowTabs
    }
}
