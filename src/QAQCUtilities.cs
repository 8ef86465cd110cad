/*
 * Copies a GIS record's fields onto an address object using a loaded field mapping, and turns a
 * component type code, culture name and geometry type into a QAQC type name. AssignAddress walks
 * every field of the record, handles ADDRKEY by itself, sends X and Y coordinates to the GPS
 * properties, and writes other mapped fields according to the kind of value the address property
 * already holds. It catches any failure and returns it as an error Result, while GetQAQCType
 * throws when no name fits.
 */
using System;
using Welririx.Core;
using Welririx.Property;
using Welririx.Core.Business;


namespace Welririx.GIS
{

    public class QAQCUtilities
    {
        #region Methods

        /// <summary>
        /// Populates the given Address object from the given GIS record and the AddressMap.
        /// </summary>
        /// <param name="record">GIS record to read from.</param>
        /// <param name="oAddress">Address object to populate.</param>
        /// <returns>Result of the assignment.</returns>
        public static Result AssignAddress(GISRecord record, ref IAddress oAddress)
        {
            Result oResult = Result.Success;

            try
            {
                // The map is loaded again on each call; nothing is cached between calls.
                AddressMap map = AddressMapService.LoadAddressMap();

                GISField addrtypeField = record.FindField("ADDRTYPE");

                AddressMapping mapping;

                foreach (GISField field in record.FieldCol)
                {
                    mapping = map.GetAddressMapping(field.Name);

                    // Special case since ADDRKEY is not part of the 'address map'
                    if (field.Name == "ADDRKEY")
                    {
                        // A null or non-numeric ADDRKEY fails TryParse, so AddressKey is left
                        // unchanged. The field then goes on to the mapping lookup like any other
                        // field.
                        int addrKey = 0;

                        if (int.TryParse(Convert.ToString(field.Value), out addrKey))
                        {
                            oAddress.SetProperty("AddressKey", addrKey);
                        }
                    }


                    // Fields with no mapping are skipped here, so the ADDRKEY check has to come
                    // before this step.
                    if (mapping == null)
                    {
                        continue;
                    }

                    if (mapping.PrimaryFieldType == PrimaryFieldTypeEnum.XCoord)
                    {
                        oAddress.GPSXCoordinate = Convert.ToDouble(field.Value);

                        continue;
                    }

                    if (mapping.PrimaryFieldType == PrimaryFieldTypeEnum.YCoord)
                    {
                        oAddress.GPSYCoordinate = Convert.ToDouble(field.Value);

                        continue;
                    }

                    // Convert the field as a string

                    String value = Convert.ToString(field.Value);

                    // Check the property to see if it is a component code
                    object propertyValue = oAddress.GetProperty(mapping.GetWelririxCommonID());
                    

                    // The type of the property's current value picks the conversion. A component
                    // code has its Code set on the same object, which is then written back below.
                    if (propertyValue is IComponentCode)
                    {
                        ((IComponentCode)propertyValue).Code = value;
                    }
                    else if (propertyValue is AddressType)
                    {
                        Type enumType = typeof(AddressType);

                        int typeKey;

                        // An empty value becomes 'A'. Otherwise the first character is
                        // upper-cased, so "b" gives 'B', which is 66 as an int.
                        if (string.IsNullOrEmpty(value) == true)
                            typeKey = 'A';
                        else
                            typeKey = value.ToUpper().ToCharArray()[0];

                        // Enum.ToObject does not check that the number matches a defined
                        // AddressType member, so any first character yields a value.
                        propertyValue = (AddressType)Enum.ToObject(enumType, typeKey);
                        
                    }
                    else
                    {
                        // A null current value, or any other type, is replaced by the raw string.
                        propertyValue = value;
                    }

                    oAddress.SetProperty(mapping.GetWelririxCommonID(), propertyValue);

                }
            }
            catch (Exception ex)
            {
                // Any exception in the loop is returned as an error Result with code 1026 instead
                // of being thrown.
                oResult = new Result(1026L, ResultSeverity.Error, ex);
            }

            return oResult;
        }

        /// <summary>
        /// Converts the component type to a QAQC type name
        /// </summary>
        /// <param name="sCultureName">Culture name</param>
        /// <param name="lComptype">Component type</param>
        /// <param name="eGeomtype">Geometry Type</param>
        /// <returns>The QAQC type name of the given component type</returns>
        public static string GetQAQCType(string sCultureName, long lComptype, WelririxGeometryType eGeomtype)
        {

            // The checks run top to bottom. An ADDRESS type with a culture other than the five
            // listed falls through to the later branches.
            if (lComptype == WelririxType.ROAD)
                return "Roadway";
            else if (lComptype == 68)
                return "StreetSegment";
            else if (lComptype == 89)
                return "RailSegment";
            else if (lComptype == WelririxType.PARCEL)
                return "Parcel";
            else if (lComptype == WelririxType.PROPERTY_INFORMATION)
                return "Property";
            else if ((lComptype == WelririxType.ADDRESS) && (sCultureName == "en-US"))
                return "USAddress";
            else if ((lComptype == WelririxType.ADDRESS) && (sCultureName == "en-AU"))
                return "AUAddress";
            else if ((lComptype == WelririxType.ADDRESS) && (sCultureName == "en-CA"))
                return "CAAddress";
            else if ((lComptype == WelririxType.ADDRESS) && (sCultureName == "en-GB"))
                return "GBAddress";
            else if ((lComptype == WelririxType.ADDRESS) && (sCultureName == "en-NZ"))
                return "NZAddress";
            else if (lComptype >= 1000 && lComptype < 5000)
            {
                // Component types from 1000 up to 4999 are named by their asset class; any other
                // class throws.
                int nClass = Utilities.GetClassFromGenericCompType((int)lComptype);
                switch (nClass)
                {
                    case (int)AssetClass.Cardinal:
                        return "PointAsset";
                    case (int)AssetClass.Linear:
                        return "LineAsset";
                    case (int)AssetClass.Ordinal:
                        return "AgencySegment";
                    default:
                        throw new Exception("Invalid QAQC type (" + lComptype.ToString() + ") Class= " + nClass.ToString());
                }
            }
            else
            {
                // Types outside that range are named by geometry. Geometries other than Point and
                // Polyline fall through to the exception below.
                if (eGeomtype == WelririxGeometryType.Point)
                    return "PointAsset";
                else if (eGeomtype == WelririxGeometryType.Polyline)
                    return "LineAsset";
            }
            throw new Exception("Invalid QAQC type (" + lComptype.ToString() + ")");
        }

        #endregion
    }

}
