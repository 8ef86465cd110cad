// Stand-in for the Welririx platform's asset management: asset types, a base asset over any
// asset table, and the roadway with its versioning.
using System;
using System.Data;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Engine;

namespace Welririx.AssetManagement
{
    /// <summary>A row of WELRIRIX.ASSETTYPES: the asset type, its class, table and moniker.</summary>
    public class AssetTypeInfo
    {
        public int CompType { get; private set; }
        public int AssetClass { get; private set; }
        public string TableName { get; private set; }
        public string Moniker { get; private set; }

        public static AssetTypeInfo Load(IAccessUser user, int compType)
        {
            return Find(user, "COMPTYPE", compType) ?? throw new Exception("Unknown asset type " + compType + ".");
        }

        public static AssetTypeInfo Find(IAccessUser user, string column, object value)
        {
            var values = new System.Collections.Generic.Dictionary<string, object> { { "@p0", value } };
            Result r = new DataEngine(user.GetProvider()).ExecSQL("SELECT * FROM WELRIRIX.ASSETTYPES WHERE " + column + " = @p0 ORDER BY COMPTYPE", values, out DataSet ds);
            if (!r.IsSuccess) throw new Exception(r.Description);
            if (r.IsNoDataFound) return null;
            DataRow row = ds.Tables[0].Rows[0];
            return new AssetTypeInfo
            {
                CompType = Convert.ToInt32(row["COMPTYPE"]), AssetClass = Convert.ToInt32(row["ASSETCLASS"]),
                TableName = row["TABLENAME"].ToString(), Moniker = row["MONIKER"].ToString()
            };
        }
    }

    /// <summary>The type of an asset, or of one of a link's end assets.</summary>
    public class AssetTypeReference
    {
        private readonly IAccessUser m_oUser;
        public AssetTypeReference(IAccessUser user, int type) { m_oUser = user; AssetType = type; }
        public int AssetType { get; set; }

        public Result LoadByKey()
        {
            return AssetTypeInfo.Find(m_oUser, "COMPTYPE", AssetType) != null
                ? Result.Success : new Result(-1, ResultSeverity.Error, "Unknown asset type " + AssetType + ".");
        }
    }

    /// <summary>
    /// An end asset of a link, held in the link's UNITKEYn column; its type is the link's UnitIDType
    /// or UnitID2Type.
    /// </summary>
    public class AssetReference
    {
        private readonly BaseAsset m_oOwner;
        private readonly string m_sKeyColumn;
        private readonly int m_iEnd;

        public AssetReference(BaseAsset owner, int end)
        {
            m_oOwner = owner;
            m_sKeyColumn = "UNITKEY" + end;
            m_iEnd = end;
        }

        public int AssetKey
        {
            get { return Converter.CastToInt(m_oOwner.GetDataValue(m_sKeyColumn)); }
            set { m_oOwner.SetDataValue(m_sKeyColumn, value); }
        }

        public Result LoadByKey()
        {
            IComponent asset = Utilities.BuildEmptyInventory((m_iEnd == 1 ? m_oOwner.UnitIDType : m_oOwner.UnitID2Type).AssetType, m_oOwner.UserInfo, null);
            asset.PrimaryKey = AssetKey;
            Result r = asset.LoadByKey();
            return r.IsNoDataFound ? new Result(-1, ResultSeverity.Error, "No end asset with key " + AssetKey + ".") : r;
        }
    }

    public interface IBaseAsset : IComponent
    {
        string ID { set; }
        string ID2 { set; }
        int AssetKey { get; }
        AssetTypeReference AssetType { get; }
        AssetReference UnitIDAsset { get; }
        AssetReference UnitID2Asset { get; }
        AssetTypeReference UnitIDType { get; }
        AssetTypeReference UnitID2Type { get; }
    }

    /// <summary>Any asset table; agency-defined tables also keep their type in COMPTYPE.</summary>
    public class BaseAsset : Component, IBaseAsset
    {
        private AssetTypeReference m_oType1, m_oType2;

        public bool IsAgencyDefined { get { return m_oTable.Moniker.Contains("AgencyDefined"); } }
        public string ID { set { SetProperty("ID", value); } }
        public string ID2 { set { SetProperty("ID2", value); } }
        public int AssetKey { get { return PrimaryKey; } }
        public AssetReference UnitIDAsset { get { return new AssetReference(this, 1); } }
        public AssetReference UnitID2Asset { get { return new AssetReference(this, 2); } }
        public AssetTypeReference UnitIDType { get { return m_oType1 = m_oType1 ?? new AssetTypeReference(UserInfo, Converter.CastToInt(GetDataValue("UNITTYPE1"))); } }
        public AssetTypeReference UnitID2Type { get { return m_oType2 = m_oType2 ?? new AssetTypeReference(UserInfo, Converter.CastToInt(GetDataValue("UNITTYPE2"))); } }

        public AssetTypeReference AssetType
        {
            get
            {
                int type = Converter.CastToInt(GetDataValue("COMPTYPE"));
                return new AssetTypeReference(UserInfo, type != 0 ? type : AssetTypeInfo.Find(UserInfo, "TABLENAME", TableName).CompType);
            }
        }

        /// <summary>
        /// End types set through UnitIDType and UnitID2Type are stored with the row. An
        /// agency-defined asset also gets its common part, the ASSET row of the same COMPKEY.
        /// </summary>
        public override Result Add()
        {
            StoreEndTypes();
            Result r = base.Add();
            if (!r.IsSuccess || !IsAgencyDefined) return r;
            var asset = (Component)ServerApplication.NewComponent("Welririx.AssetManagement.Asset", UserInfo);
            asset.CopyFrom(this, true, false);
            return r + asset.Insert();
        }
        public override Result Update() { StoreEndTypes(); return base.Update(); }

        private void StoreEndTypes()
        {
            if (m_oType1 != null) SetDataValue("UNITTYPE1", m_oType1.AssetType);
            if (m_oType2 != null) SetDataValue("UNITTYPE2", m_oType2.AssetType);
        }
    }
}

namespace Welririx.AssetManagement.Roadway
{
    [Flags]
    public enum RoadwayRelativeVersioningOptions
    {
        COPY_ATTRIBUTES = 1, COPY_ASSETS = 2, COPY_DISTANCE_MARKERS = 4, COPY_ELEMENTS = 8, COPY_LANES = 16, COPY_MARKINGS = 32
    }

    /// <summary>What a new roadway version takes over from the old one.</summary>
    public class VersionDetails
    {
        public bool CopyAttributes { get; set; }
        public bool CopyAssets { get; set; }
        public bool CopyDistanceMarkers { get; set; }
        public bool CopyElements { get; set; }
        public bool CopyLanes { get; set; }
        public bool CopyMarkings { get; set; }
    }

    public interface IRoadway : IComponent
    {
        int Version { get; }
        bool IsCurrent { get; }
        IBaseAsset Asset { get; }
        Result VersionRoadway(IRoadway roadway, VersionDetails details);
    }

    public class Roadway : BaseAsset, IRoadway
    {
        public IBaseAsset Asset { get { return this; } }

        public override Result Add() { return WithTypeKey(base.Add); }
        public override Result Update() { return WithTypeKey(base.Update); }

        /// <summary>
        /// The GIS gives UNITTYPE as the roadway type's name (RWDEFN.RWTYPE); the row stores its
        /// RWKEY. A name is written as its key and kept as the value afterwards; a number as it is.
        /// </summary>
        private Result WithTypeKey(Func<Result> write)
        {
            object type = GetDataValue("UNITTYPE");
            if (!(type is string name) || int.TryParse(name, out _)) return write();
            var values = new System.Collections.Generic.Dictionary<string, object> { { "@p0", name } };
            Result r = new DataEngine(GetProvider()).ExecSQL("SELECT RWKEY FROM " + m_oTable.Owner + ".RWDEFN WHERE RWTYPE = @p0", values, out DataSet ds);
            if (r.IsNoDataFound) return new Result(-1, ResultSeverity.Error, "No roadway type is named '" + name + "'.");
            if (!r.IsSuccess) return r;
            SetDataValue("UNITTYPE", ds.Tables[0].Rows[0][0]);
            r = write();
            SetDataValue("UNITTYPE", name);
            return r;
        }

        /// <summary>Versions the roadway in place: afterwards this object is the new version.</summary>
        public Result VersionRoadway(IRoadway roadway, VersionDetails details)
        {
            Roadway road = (Roadway)roadway;
            Result r = road.CreateNewVersion(out Roadway newVersion);
            if (r.IsSuccess) r += road.CopyFrom(newVersion, true, true);
            return r;
        }
    }
}
