namespace Welririx.GIS
{
    /// <summary>
    /// What a QA/QC check found. Each group is one value under several names: the checks set one
    /// name and the synchronisation reads another. The name the repair reads comes first, so it
    /// is the one XmlSerializer writes; every name reads back.
    /// </summary>
    public enum DataInconsistencyType
    {
        /// <summary>Inventory record with no GIS feature; resolved manually.</summary>
        EXTERNAL_NOT_FOUND = 0,
        WelririxOrphans = EXTERNAL_NOT_FOUND,
        Orphan = EXTERNAL_NOT_FOUND,

        /// <summary>GIS feature with no inventory record; the repair creates it.</summary>
        GIS_ORPHAN = 1,
        GISOrphans = GIS_ORPHAN,

        /// <summary>The GIS key no longer matches; the repair finds the record by its IDs.</summary>
        GIS_RECORDS = 2,
        ChangedKey = GIS_RECORDS,

        /// <summary>The key matches but the identifying values differ.</summary>
        BAD_DATA = 3,
        BadData = BAD_DATA,

        /// <summary>A mapped extended field differs.</summary>
        NEW_XF_ASSOCINFO_FIELD = 4,
        ExtendedField = NEW_XF_ASSOCINFO_FIELD,

        /// <summary>Duplicate IDs in the versioned setup; resolved manually.</summary>
        EXTERNAL_DUPLICATE = 5,
        VersionDiscrepancy = EXTERNAL_DUPLICATE,
        CurrentFlagMissed = EXTERNAL_DUPLICATE,
        ChangedVersion = EXTERNAL_DUPLICATE,
        ExtendedFieldsInconsistence = EXTERNAL_DUPLICATE,

        /// <summary>The GIS points at an old version; the repair creates a new version.</summary>
        GIS_VERSION = 6,
        KeyVersioned = GIS_VERSION,
        VersionInconsistency = GIS_VERSION,
        PrclIsNotCurrentVersion = GIS_VERSION,

        /// <summary>Changed key to a non-current or expired version; no automatic repair.</summary>
        ChangedKeyVersioned = 7,
        ExpiredVersion = ChangedKeyVersioned,
        NonCurrentParcel = ChangedKeyVersioned
    }
}
