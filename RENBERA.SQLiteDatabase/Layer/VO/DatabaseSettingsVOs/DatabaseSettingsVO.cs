/*
 * Exposes the stored database Version as a value object, which only code in this assembly can
 * build from a DatabaseSettingsEntity.
 */
using RENBERA.SQLiteDatabase.Entity;

namespace RENBERA.SQLiteDatabase.Layer.VO.DatabaseSettingsVOs
{
    public class DatabaseSettingsVO
    {
    #region Public Properties

        public int Version { get; set; }

    #endregion

    #region Internal Constructors

        internal DatabaseSettingsVO(DatabaseSettingsEntity data)
        {
            Version = data.Version;
        }

    #endregion
    }
}
