/*
 * Classifies each data platform enum value in static tables: a category group, a display group
 * with a sort position, a title, a description and a license capability. The tables are built
 * once, when the type is initialized. The lookup methods scan the tuple lists in order and fall
 * back to the enum's default value when a platform is missing. DataPlatformLicenseCapabilities
 * chains the display-group lookup into the capability dictionary. The category table and the
 * display table cover different sets of platforms and can place one platform differently: Ax7 is
 * in the OData category but the AX display group.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Perceiveit.Data;

using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Common
{
    /// <summary>
    /// Describes the administered data platform
    /// </summary>
    public class DataPlatforms
    {
        /// <summary>
        /// Category table with 25 pairs, one per platform, read by DataPlatformGroup,
        /// DataPlatformList and the IsDataPlatform checks. A platform may appear only once, because
        /// the lookups keep only the first match. List order matters: it is the order
        /// DataPlatformList yields. Ax7 is paired with the OData group rather than AX, so
        /// IsDataPlatformAX returns false for it. Mobile is paired with Financial, and HubSpot,
        /// WebService, Management and Generic each have a group of their own.
        /// </summary>
        private static readonly List<System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>> DataPlatformGroups =
    new List<System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup> >
        {
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.Ax7, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.OData),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.Ax2012R3, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.AX),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.Ax2012R2, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.AX),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.Ax2012, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.AX),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.Ax2009, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.AX),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.Ax4, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.AX),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.CRM365, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.CRM),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.CRM2016, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.CRM),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.CRM2015, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.CRM),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.CRM2013, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.CRM),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.CRM2011, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.CRM),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.MsSql, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.DB),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.Oracle, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.DB),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.MySql, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.DB),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.OtherDb, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.DB),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.OLAP2016, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.OLAP),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.OLAP2014, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.OLAP),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.OLAP2012, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.OLAP),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.OLAP2008, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.OLAP),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.Mobile, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.Financial),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.HubSpot, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.HubSpot),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.WebService, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.Web),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.OData, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.OData),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.Management, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.Management),
            new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformGroup>(CyriRen.Atlas6.Common.PCL.DataPlatform.Generic, CyriRen.Atlas6.Common.PCL.DataPlatformGroup.Generic),
        };
        
        /// <summary>
        /// Counter read by the display table's initializer. It must stay declared above that table,
        /// because static field initializers run in text order. It starts at 0, and each
        /// post-increment hands out the current value and then adds one, so after initialization it
        /// holds 20.
        /// </summary>
        private static int _displayOrder;
        /// <summary>
        /// Display table of 20 entries: platform, display group and sort position. The positions
        /// come from _displayOrder++ in list order, so they run 0 to 19 with no gaps. AX takes 0–5,
        /// CRM 6–10, Relational 11–14, OLAP 15–18 and OData 19. For example, MsSql gets 11.
        /// Inserting a row renumbers every row after it. Mobile, HubSpot, WebService, Management
        /// and Generic are absent, so they are not displayed and have no display group here.
        /// </summary>
        private static readonly List<System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>> DataPlatformDisplayGroups =
            new List<System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>>
                {
                        
                    //Ax
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.Ax7,                (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.AX),               _displayOrder++),
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.Ax2012R3,             (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.AX),               _displayOrder++),
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.Ax2012R2,             (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.AX),               _displayOrder++),
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.Ax2012,             (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.AX),               _displayOrder++),
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.Ax2009,                 (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.AX),               _displayOrder++),
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.Ax4,                (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.AX),               _displayOrder++),

                    //Crm
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.CRM365,               (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.CRM),              _displayOrder++),
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.CRM2016,       (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.CRM),              _displayOrder++),
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.CRM2015,         (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.CRM),              _displayOrder++),
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.CRM2013,          (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.CRM),              _displayOrder++),
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.CRM2011,              (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.CRM),              _displayOrder++),

                    //Relational
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.MsSql,        (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.Relational),       _displayOrder++),
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.Oracle,          (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.Relational),       _displayOrder++),
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.MySql,           (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.Relational),       _displayOrder++),
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.OtherDb,          (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.Relational),       _displayOrder++),
                    
                    //Olap
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.OLAP2016,          (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.OLAP),             _displayOrder++),
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.OLAP2014,          (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.OLAP),             _displayOrder++),
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.OLAP2012,               (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.OLAP),             _displayOrder++),
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.OLAP2008,                (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.OLAP),             _displayOrder++),

                    //OData
                    new System.Tuple<CyriRen.Atlas6.Common.PCL.DataPlatform, CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup, int>(CyriRen.Atlas6.Common.PCL.DataPlatform.OData,                 (CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.OData),            _displayOrder++),
                };

        /// <summary>
        /// Heading text for each display group, looked up by the group key. The Relational and DB
        /// groups both map to "Database Services", so two distinct groups can show the same
        /// heading.
        /// </summary>
        public static readonly Dictionary<DataPlatformDisplayGroup, string> DataPlatformDisplayGroupTitle =
            new Dictionary<DataPlatformDisplayGroup, string>
                {
                    {CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.AX,            "AX Services"},
                    {CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.CRM,           "CRM Services"},
                    {CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.Relational,    "Database Services"},
                    {CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.OLAP,          "OLAP Services"},
                    {CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.OData,         "OData Services"},
                    // Management Studio (066) lists a heading for every display group, used in the list above or not.
                    {CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.DB,            "Database Services"},
                    {CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.Atlas,         "Atlas Services"},
                    {CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.GenericAtlas,  "Generic Atlas Services"},
                    {CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.AtlasServer,   "Atlas Server Services"},
                    {CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.SSAS,          "SSAS Services"},
                };

        /// <summary>
        /// Lists the displayable platforms by their sort position. The positions increase in list
        /// order and OrderBy keeps equal keys in place, so the result matches the list as written,
        /// starting with Ax7 and ending with OData.
        /// </summary>
        public static IEnumerable<DataPlatform> DataPlatformDisplay
        {
            // The getter builds a new deferred query on every read; it sorts again each time the
            // result is enumerated.
            get
            {
                // Projects each tuple to just its platform after sorting, so callers who need the
                // position number must use DisplayOrder.
                return
                    DataPlatformDisplayGroups
                        .OrderBy((dp) => dp.Item3)
                        .Select((dp) => dp.Item1);
            }
        }
        /// <summary>
        /// License capability required for each display group. It has keys for only AX, CRM,
        /// Relational, OLAP and OData, which are the five groups the display table uses. Indexing
        /// with any other group throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<DataPlatformDisplayGroup, LicenseCapabilities> DataPlatformDisplayGroupLicenseCapabilities =
            new Dictionary<DataPlatformDisplayGroup, LicenseCapabilities>
                {
                    {CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.AX, LicenseCapabilities.AxSourceSystemServices},
                    {CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.CRM, LicenseCapabilities.CrmSourceSystemServices},
                    {CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.Relational, LicenseCapabilities.NonAxRelationalSql},
                    {CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.OLAP, LicenseCapabilities.NonAxOlapSql},
                    {CyriRen.Atlas6.Common.PCL.DataPlatformDisplayGroup.OData, LicenseCapabilities.ODataSql}
                };

        /// <summary>
        /// Short display names keyed by platform, 22 entries. WebService, Management and Generic
        /// have no entry, so indexing this dictionary with them throws KeyNotFoundException;
        /// TryGetValue avoids that.
        /// </summary>
        public static readonly Dictionary<DataPlatform, string> DataPlatformTitle =
            new Dictionary<DataPlatform, string>
                {
                    {DataPlatform.Ax4, "Dynamics AX 4"},
                    {DataPlatform.Ax2009, "Dynamics AX 2009"},
                    {DataPlatform.Ax2012, "Dynamics AX 2012"},
                    {DataPlatform.Ax2012R2, "Dynamics AX 2012 R2"},
                    {DataPlatform.Ax2012R3, "Dynamics AX 2012 R3"},
                    {DataPlatform.Ax7, "Dynamics 365 for Operations"},
                    {DataPlatform.CRM2011, "Dynamics CRM 2011"},
                    {DataPlatform.CRM2013, "Dynamics CRM 2013"},
                    {DataPlatform.CRM2015, "Dynamics CRM 2015"},
                    {DataPlatform.CRM2016, "Dynamics CRM 2016"},
                    {DataPlatform.CRM365, "Dynamics 365"},
                    {DataPlatform.MsSql, "Microsoft SQL Database"},
                    {DataPlatform.Oracle, "Oracle Database"},
                    {DataPlatform.MySql, "MySql Database"},
                    {DataPlatform.OtherDb, "Other Database"},
                    {DataPlatform.Mobile, "Mobile"},
                    {DataPlatform.OLAP2008, "SQL Server OLAP 2008"},
                    {DataPlatform.OLAP2012, "SQL Server OLAP 2012"},
                    {DataPlatform.OLAP2014, "SQL Server OLAP 2014"},
                    {DataPlatform.OLAP2016, "SQL Server OLAP 2016"},
                    {DataPlatform.HubSpot, "Hubspot"},
                    {DataPlatform.OData, "OData"},
                };

        /// <summary>
        /// Longer descriptions with the same 22 keys as DataPlatformTitle, so the same three
        /// platforms are absent. Some texts differ from the titles only in casing or a prefix; for
        /// example, MySql is titled "MySql Database" but described as "MySQL Database".
        /// </summary>
        public static readonly Dictionary<DataPlatform, string> DataPlatformDescription =
            new Dictionary<DataPlatform, string>
                {
                    {DataPlatform.Ax4, "Microsoft Dynamics - AX 4"},
                    {DataPlatform.Ax2009, "Microsoft Dynamics - AX 2009"},
                    {DataPlatform.Ax2012, "Microsoft Dynamics - AX 2012"},
                    {DataPlatform.Ax2012R2, "Microsoft Dynamics - AX 2012 R2"},
                    {DataPlatform.Ax2012R3, "Microsoft Dynamics - AX 2012 R3"},
                    {DataPlatform.Ax7, "Microsoft Dynamics 365 for Operations"},
                    {DataPlatform.CRM2011, "Microsoft Dynamics - CRM 2011"},
                    {DataPlatform.CRM2013, "Microsoft Dynamics - CRM 2013"},
                    {DataPlatform.CRM2015, "Microsoft Dynamics - CRM 2015"},
                    {DataPlatform.CRM2016, "Microsoft Dynamics - CRM 2016"},
                    {DataPlatform.CRM365, "Microsoft Dynamics 365 (Sales, Customer Service, Field Services and Project Service Automation)."},
                    {DataPlatform.MsSql, "Microsoft SQL Database"},
                    {DataPlatform.Oracle, "Oracle Database"},
                    {DataPlatform.MySql, "MySQL Database"},
                    {DataPlatform.OtherDb, "Other Database"},
                    {DataPlatform.Mobile, "Mobile"},
                    {DataPlatform.OLAP2008, "Microsoft SQL Server OLAP 2008"},
                    {DataPlatform.OLAP2012, "Microsoft SQL Server OLAP 2012"},
                    {DataPlatform.OLAP2014, "Microsoft SQL Server OLAP 2014"},
                    {DataPlatform.OLAP2016, "Microsoft SQL Server OLAP 2016"},
                    {DataPlatform.HubSpot, "HubSpot"},
                    {DataPlatform.OData, "OData"},
                };

        /// <summary>
        /// Platforms treated as not updatable; it currently holds only OtherDb. The field is
        /// public, static and not readonly, so any code can replace the whole sequence.
        /// </summary>
        public static IEnumerable<DataPlatform> DataPlatformsDontUpdate =
            new List<DataPlatform>
                {
                    DataPlatform.OtherDb
                };


        /// <summary>
        /// Returns the license capability for a platform in two steps: platform to display group,
        /// then display group to capability. For example, Oracle maps to Relational and then to
        /// NonAxRelationalSql.
        /// </summary>
        public static LicenseCapabilities DataPlatformLicenseCapabilities(DataPlatform dataPlatform)
        {
            // For a platform missing from the display table, such as Mobile, the inner call
            // returns the display group enum's default value. The dictionary index then throws
            // KeyNotFoundException unless that default happens to be one of the five capability
            // keys.
            return DataPlatformDisplayGroupLicenseCapabilities[DataPlatformDisplayGroup(dataPlatform)];
        }

        /// <summary>
        /// Accepts a platform name as text and resolves its category group. For example, "MsSql"
        /// gives DB and "Ax7" gives OData.
        /// </summary>
        public static DataPlatformGroup DataPlatformGroup(string dataPlatform)
        {
            // Enum.Parse is case-sensitive here and also accepts numeric strings. A null argument
            // throws ArgumentNullException, and an empty or unknown name throws ArgumentException.
            // A numeric string that matches no platform still parses, and the lookup then returns
            // the default group.
            return DataPlatformGroup((DataPlatform)System.Enum.Parse(typeof(DataPlatform), dataPlatform));
        }

        /// <summary>
        /// Scans the category table in order and returns the group of the first pair whose platform
        /// matches.
        /// </summary>
        public static DataPlatformGroup DataPlatformGroup(DataPlatform dataPlatform)
        {
            // FirstOrDefault gives the group enum's zero value when no pair matches. That result
            // cannot be told apart from a real group whose value is zero.
            return (from t in DataPlatformGroups
                    where t.Item1.Equals(dataPlatform)
                    select t.Item2).FirstOrDefault();
        }

        /// <summary>
        /// Finds a platform's display group by a linear scan of the display table; the sort
        /// position is ignored.
        /// </summary>
        public static DataPlatformDisplayGroup DataPlatformDisplayGroup(DataPlatform dataPlatform)
        {
            // Platforms not in the display table, such as HubSpot or Generic, get the display
            // group enum's default value instead of an exception. This result feeds the capability
            // lookup.
            return (from t in DataPlatformDisplayGroups
                    where t.Item1.Equals(dataPlatform)
                    select t.Item2).FirstOrDefault();
        }

        /// <summary>
        /// Lists every platform in a category group, in category-table order. For example, AX
        /// yields Ax2012R3, Ax2012R2, Ax2012, Ax2009 and Ax4, while OData yields Ax7 and then
        /// OData.
        /// </summary>
        public static IEnumerable<DataPlatform> DataPlatformList(DataPlatformGroup dataPlatformGroup)
        {
            // The query is deferred: it is not run until enumerated, and it yields nothing for a
            // group with no pairs.
            return (from t in DataPlatformGroups
                    where t.Item2.Equals(dataPlatformGroup)
                    select t.Item1);
        }

        /// <summary>
        /// True only for platforms whose category group is AX. Ax7 is excluded, because the
        /// category table puts it in OData.
        /// </summary>
        public static bool IsDataPlatformAX(DataPlatform dataPlatform)
        {
            // Builds the group's platform list and searches it on each call. Both steps are linear
            // in the table size, which is small and fixed.
            return DataPlatformList(CyriRen.Atlas6.Common.PCL.DataPlatformGroup.AX).Contains(dataPlatform);
        }

        /// <summary>
        /// True for the five CRM versions, CRM2011 through CRM365, which are the platforms paired
        /// with the CRM group.
        /// </summary>
        public static bool IsDataPlatformCRM(DataPlatform dataPlatform)
        {
            // Uses the same list-then-search approach as IsDataPlatformAX.
            return DataPlatformList(CyriRen.Atlas6.Common.PCL.DataPlatformGroup.CRM).Contains(dataPlatform);
        }

        /// <summary>
        /// True for MsSql, Oracle, MySql and OtherDb, the platforms in the DB category group. This
        /// group is distinct from the Relational display group, although both hold the same four
        /// platforms.
        /// </summary>
        public static bool IsDataPlatformDB(DataPlatform dataPlatform)
        {
            // Uses the same list-then-search approach as IsDataPlatformAX.
            return DataPlatformList(CyriRen.Atlas6.Common.PCL.DataPlatformGroup.DB).Contains(dataPlatform);
        }

        /// <summary>
        /// Exposes each displayable platform's sort position as a lookup. For example, CRM365 maps
        /// to 6 and OData to 19.
        /// </summary>
        public static Dictionary<DataPlatform, int> DisplayOrder
        {
            // Each read allocates a new dictionary, so callers who change it do not affect the
            // table or other callers.
            get
            {
                // ToDictionary throws ArgumentException if a platform appears twice in the display
                // table, so each platform may be listed only once there. Platforms that are not
                // displayed are absent from the result.
                return DataPlatformDisplayGroups.ToDictionary(t => t.Item1, t => t.Item3);
            }
        }
    }
}
