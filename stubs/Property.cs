// Stand-in for the Welririx platform's property side: parcels, property information, addresses
// and the address map of the current culture (table WELRIRIX.ADDRESSMAP).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Security;

namespace Welririx.Property
{
    public interface IParcelBase
    {
        bool IsCurrent { get; }
    }

    public interface IParcel : IComponent, IParcelBase
    {
        int Version { get; }
        object ParcelKey { get; }
        Result CreateNewVersion(out IParcel newVersion);
    }

    public interface IPropertyInformation : IComponent
    {
        int Version { get; }
        bool IsCurrent { get; }
        object PropertyKey { get; }
        Result CreateNewVersion(out IPropertyInformation newVersion);
    }

    public interface IAddress : IComponent
    {
        int Version { get; }
        bool IsCurrent { get; }
        object AddressKey { get; }
        double GPSXCoordinate { set; }
        double GPSYCoordinate { set; }
        Result CreateNewVersion(out IAddress newVersion);
        IEnumerable<string> GetAddressFieldNames();
    }

    public class Parcel : Component, IParcel
    {
        public object ParcelKey { get { return PrimaryKey; } }
        public Result CreateNewVersion(out IParcel newVersion) { return CreateNewVersion<IParcel>(out newVersion); }
    }

    public class PropertyInformation : Component, IPropertyInformation
    {
        public object PropertyKey { get { return PrimaryKey; } }
        public Result CreateNewVersion(out IPropertyInformation newVersion) { return CreateNewVersion<IPropertyInformation>(out newVersion); }
    }

    /// <summary>Address type codes: the character of ADDRTYPE.</summary>
    public enum AddressType { Address = 'A', Road = 'R', Intersection = 'I' }

    public enum PrimaryFieldTypeEnum { None, AddressType, BuildingNumber, IntersectionBuildingNumber, PortionOf, XCoord, YCoord, Latitude, Longitude }

    /// <summary>A coded address value; setting Code writes the address's column.</summary>
    public class AddressCode : IComponentCode
    {
        private readonly Component m_oOwner;
        private readonly string m_sColumn;
        public AddressCode(Component owner, string column) { m_oOwner = owner; m_sColumn = column; }
        public string Code
        {
            get { return Convert.ToString(m_oOwner.GetDataValue(m_sColumn)); }
            set { m_oOwner.SetDataValue(m_sColumn, value); }
        }
    }

    public class Address : Component, IAddress
    {
        private AddressMap m_oMap;
        private AddressMap Map { get { return m_oMap = m_oMap ?? AddressMapService.LoadAddressMap(); } }

        public object AddressKey { get { return PrimaryKey; } }
        public double GPSXCoordinate { set { SetDataValue("GPSX", value); } }
        public double GPSYCoordinate { set { SetDataValue("GPSY", value); } }

        /// <summary>The address type reads as an AddressType, a coded field as an IComponentCode.</summary>
        public override object GetProperty(string commonId)
        {
            AddressMapping mapping = Map.GetAllMappedFields()
                .FirstOrDefault(m => string.Equals(m.GetWelririxCommonID(), commonId, StringComparison.OrdinalIgnoreCase));
            if (mapping != null && mapping.PrimaryFieldType == PrimaryFieldTypeEnum.AddressType)
            {
                string type = Convert.ToString(base.GetProperty(commonId));
                return (AddressType)(type.Length > 0 ? type.ToUpperInvariant()[0] : 'A');
            }
            if (mapping != null && mapping.IsCode) return new AddressCode(this, m_oTable.ResolveColumn(commonId));
            return base.GetProperty(commonId);
        }

        public override Result SetProperty(string commonId, object value)
        {
            return base.SetProperty(commonId, value is AddressType type ? ((char)type).ToString() : value);
        }

        public Result CreateNewVersion(out IAddress newVersion) { return CreateNewVersion<IAddress>(out newVersion); }

        public IEnumerable<string> GetAddressFieldNames()
        {
            return Map.GetAllMappedFields().Select(m => m.GetWelririxDBColumn());
        }
    }

    public class AddressMapping
    {
        internal string m_sWelririxCommonID, m_sWelririxDBColumn, m_sMirrorColumn;
        internal string m_sRequiredFor = "";

        public string GISField { get; internal set; }
        public PrimaryFieldTypeEnum PrimaryFieldType { get; internal set; }
        public bool IsCode { get; internal set; }

        public string GetWelririxCommonID() { return m_sWelririxCommonID; }
        public string GetWelririxDBColumn() { return m_sWelririxDBColumn; }
        public string GetMirrorCommonID() { return m_sMirrorColumn; }
        public string GetMirrorDBColumn() { return m_sMirrorColumn; }
        public bool IsRequired(string addressType) { return m_sRequiredFor.Contains(addressType.ToUpperInvariant()); }
    }

    public class AddressMap
    {
        private readonly List<AddressMapping> m_aMappings;

        internal AddressMap(string culture, List<AddressMapping> mappings)
        {
            LastKnownCulture = culture;
            m_aMappings = mappings;
        }

        public string LastKnownCulture { get; }

        public AddressMapping AddressType { get { return m_aMappings.First(m => m.PrimaryFieldType == PrimaryFieldTypeEnum.AddressType); } }

        public AddressMapping GetAddressMapping(string gisField)
        {
            return m_aMappings.FirstOrDefault(m => string.Equals(m.GISField, gisField, StringComparison.OrdinalIgnoreCase));
        }

        public List<AddressMapping> GetAllMappedFields() { return m_aMappings.ToList(); }

        public List<string> GetMirrorTableColumnNames() { return m_aMappings.Select(m => m.GetMirrorDBColumn().ToUpperInvariant()).ToList(); }

        public List<AddressMapping> GetRequired(string addressType) { return m_aMappings.Where(m => m.IsRequired(addressType)).ToList(); }

        /// <summary>Every field the map requires for the address's type must hold a value.</summary>
        public Result ValidateRequiredFields(IAddress address)
        {
            Result r = Result.Success;
            string type = Convert.ToString(address.GetDataValue(AddressType.GetWelririxDBColumn()));
            foreach (AddressMapping m in GetRequired(type.Length > 0 ? type : "A"))
                if (Utilities.IsEmptyValue(address.GetDataValue(m.GetWelririxDBColumn())))
                    r += new Result(1022, ResultSeverity.Error, m.GISField + " is a required field and must contain a value.");
            return r;
        }
    }

    public static class AddressMapService
    {
        /// <summary>The map of the current culture, in the order of WELRIRIX.ADDRESSMAP.SEQ.</summary>
        public static AddressMap LoadAddressMap()
        {
            string culture = ServerApplication.SysConfig.Culture.Name;
            var values = new Dictionary<string, object> { { "@p0", culture } };
            Result r = new DataEngine(UserSecurityService.CurrentUser.GetProvider())
                .ExecSQL("SELECT * FROM WELRIRIX.ADDRESSMAP WHERE CULTURE = @p0 OR CULTURE = '*' ORDER BY SEQ", values, out DataSet ds);
            if (!r.IsSuccess) throw new Exception(r.Description);
            var mappings = ds.Tables[0].Rows.Cast<DataRow>().Select(row => new AddressMapping
            {
                GISField = row["GISFIELD"].ToString(),
                PrimaryFieldType = Enum.Parse<PrimaryFieldTypeEnum>(row["PRIMARYFIELDTYPE"].ToString()),
                IsCode = row["ISCODE"].ToString() == "Y",
                m_sRequiredFor = row["REQUIREDFOR"].ToString(),
                m_sWelririxCommonID = row["WELRIRIXCOMMONID"].ToString(),
                m_sWelririxDBColumn = row["WELRIRIXDBCOLUMN"].ToString(),
                m_sMirrorColumn = row["MIRRORCOLUMN"].ToString()
            }).ToList();
            return new AddressMap(culture, mappings);
        }
    }
}
