namespace RENBERA.Signing.Sign.ASIC.Settings
{
    /// <summary>Druh podpisu uvnitř ASiC kontejneru.</summary>
    public enum SignatureType
    {
        /// <summary>
        /// Members have no explicit values, so reordering them changes their stored integers.
        /// </summary>
        XAdES,
        CAdES,
    }
}
