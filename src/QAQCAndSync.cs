/*
 * Checks GIS layers against the inventory tables and repairs the differences found. A QA/QC run
 * locks each free layer type through a MIRRUNTIME component, prepares mirror columns, loads the
 * GIS records into the mirror table in one provider transaction, runs a fixed sequence of
 * per-layer queries that collect QAQCRecord items, serializes them to XML, then drops the mapped
 * columns and unlocks. PerformQAQC does all of this in one call. QAQC_1 to QAQC_4 split it into
 * steps that pass the lock state along in each LayerArgs.IsLayerBusy, so they must run in that
 * order. PerformSynchronization then repairs each returned record according to its inconsistency
 * type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using Welririx.Core;
using Welririx.Data.Schema;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Engine;
using Welririx.Core.AccessControl;
using Welririx.Core.Security;
using Welririx.Core.Comparison;

using Welririx.Property;
using Welririx.AssetManagement;
using Welririx.AssetManagement.Roadway;

namespace Welririx.GIS
{
    /// <summary>
    /// Keeps state between calls on one instance. The busy-flag table, the latest arguments and the
    /// record cap are fields, so the step methods, RunQueries and BusyLayers read whatever an
    /// earlier call on the same instance left behind.
    /// </summary>
    public class QAQCAndSync
    {
        /// <summary>
        /// Upper bound on collected QAQC records, where 0 means no bound. Only QAQC_3_RunQAQC
        /// assigns it. PerformQAQC runs with whatever value an earlier call left, which is 0 on a
        /// new instance. RunQueries passes it to Init and compares it with the running record
        /// count.
        /// </summary>
        private int MAXQAQCRECORDS = 0;

        /// <summary>
        /// Data provider of the user who is current at construction. Both mirror-table population
        /// methods begin, commit and roll back their transaction on it, and GetAnEngine asks the
        /// data factory for an engine with it.
        /// </summary>
        private CDBProvider m_oProvider;
        /// <summary>
        /// Assembly named QAQC, loaded once in the constructor. Every checker in this class is
        /// created from it by type name with ignoreCase set to true. CreateInstance returns null
        /// when the name matches no type, and the cast to QAQC_Base then passes that null on.
        /// </summary>
        private Assembly m_oAssembly;
        /// <summary>
        /// Arguments of the latest public call. RunQueries reads EnableGISVersioning from this
        /// field and not from a parameter, so every caller of RunQueries stores its args here
        /// first.
        /// </summary>
        private GISQAQCArgs _QAQCArgs;
        private int _MaxQAQCResults;

        /// <summary>
        /// Joins the keys whose stored flag is false, each followed by a semicolon, so it lists the
        /// types this instance treated as free. For example, free types 20 and 31 give "20;31;" or
        /// "31;20;", because a Hashtable has no fixed order. A table with no entries gives an empty
        /// string.
        /// </summary>
        public string BusyLayers
        {
            get
            {
                string sCheckResult = string.Empty;
                if (m_oHtBusys != null)
                {
                    foreach (DictionaryEntry oEntry in m_oHtBusys)
                    {
                        if (!(bool)oEntry.Value)
                        {
                            sCheckResult += oEntry.Key.ToString() + ";";
                        }
                    }
                }
                return sCheckResult;
            }
        }

        /// <summary>
        /// Reads the current user at once, so an instance can only be built where
        /// UserSecurityService.CurrentUser is set. That user's ProviderName selects m_oProvider
        /// through the out parameter.
        /// </summary>
        public QAQCAndSync()
        {
            // Starts empty so that BusyLayers can be read before any run. Each run that uses the
            // table replaces it with a new one.
            m_oHtBusys = new Hashtable();
            IAccessUser oAccessUser = UserSecurityService.CurrentUser;
            ServerApplication.GetProvider(oAccessUser.ProviderName, out m_oProvider);
            m_oAssembly = Assembly.Load("QAQC");
        }

        /// <summary>
        /// Keyed by WelririxObjtype. True means the layer was already locked when this instance
        /// checked it, so its records are neither mirrored nor queried. A missing key reads as
        /// false through Convert.ToBoolean(null).
        /// </summary>
        private Hashtable m_oHtBusys;

        /// <summary>
        /// Runs a complete QA/QC pass in one call. On success xmlWelririxTypes holds one status per
        /// entry of LayerArgsList, in the same order, and xml is a one-element array holding every
        /// collected record. When a step fails before serialization, both outputs keep their
        /// initial values ("" and null) and the returned Result carries error 1027.
        /// </summary>
        public Result PerformQAQC(GISQAQCArgs args, out string xmlWelririxTypes, out string[] xml)
        {
            Result result = Result.Success;
            string sMethod = "QAQCAndSync.PerformQAQC";
            xmlWelririxTypes = "";
            xml = null;
            IAccessUser oAccessUser = UserSecurityService.CurrentUser;
            // Lock service for layer types. CheckStatus fills bBusy for a type, and SetStatus with
            // true or false takes or releases that type's lock.
            IMIRRUNTIME busyObj = ServerApplication.NewComponent("Welririx.GIS.MIRRUNTIME", oAccessUser) as IMIRRUNTIME;
            _QAQCArgs = args;

            try
            {
                bool bBusy = false;
                // Replaced on every call, so flags from an earlier run on this instance cannot
                // mark a type busy in this one.
                m_oHtBusys = new Hashtable();
                // The lock state is read before SetStatus, and once per type, so the flag stored
                // below reflects other users and not the lock this loop takes.
                for (int i = 0; i < args.LayerArgsList.Count && result.IsSuccess; i++)
                {
                    LayerArgs curLayer = args.LayerArgsList[i];
                    // A later layer with the same type reuses the first flag. When that flag is
                    // false, the lock, the mirror cleanup and the column creation below run again
                    // for the second layer of that type.
                    if (m_oHtBusys.ContainsKey(curLayer.WelririxObjtype))
                        bBusy = (bool)m_oHtBusys[curLayer.WelririxObjtype];
                    else
                        busyObj.CheckStatus(curLayer.WelririxObjtype, out bBusy);
                    // Busy layers are recorded too, so PopulateMirTable and the query loop below
                    // skip them. The flag is stored before the lock is taken, so a failure below
                    // still releases it.
                    m_oHtBusys[curLayer.WelririxObjtype] = bBusy;
                    if (!bBusy)
                    {
                        // The lock is taken before the mirror tables are touched. An error from
                        // SetStatus stops Init and RemoveMirRecordsByType below through the
                        // IsSuccess checks and ends the loop.
                        result += busyObj.SetStatus(curLayer.WelririxObjtype, true);
                        string sWelririxTableName = curLayer.WelririxTableName;

                        // Schema table of the layer's inventory table, looked up with the
                        // configured culture. Its Moniker names the inventory component that is
                        // created next.
                        SchemaTable welririxTable = Utilities.GetTable(sWelririxTableName, ServerApplication.SysConfig.Culture.Name, oAccessUser);

                        IComponent comp = ServerApplication.NewComponent(welririxTable.Moniker, oAccessUser);

                        // The checker class name is "Welririx.GIS.QAQC_" followed by the name
                        // GetQAQCType returns for the layer's type and geometry, so layers of one
                        // type can use different checkers.
                        QAQC_Base oQAQC = (QAQC_Base)m_oAssembly.CreateInstance("Welririx.GIS.QAQC_" +
                            QAQCUtilities.GetQAQCType(ServerApplication.SysConfig.Culture.Name, curLayer.WelririxObjtype, curLayer.Geomtype), true);

                        if (result.IsSuccess)
                        {
                            // Init receives the component's schema table and the layer.
                            // RemoveMirRecordsByType runs only after Init succeeds.
                            result += oQAQC.Init(comp.GetTheSchemaTable(), curLayer);
                        }
                        if (result.IsSuccess)
                        {
                            // Mirror records of this type are removed here, before
                            // PopulateMirTable loads args.Records below.
                            result += oQAQC.RemoveMirRecordsByType(curLayer.WelririxObjtype);
                        }
                        result += oQAQC.CreateMirColumnsForLayer(curLayer);

                    }
                }
                if (result.IsSuccess)
                {
                    // Runs after the lock loop because PopulateMirTable reads m_oHtBusys to skip
                    // records of busy types. Before this loop has run, that table would be empty
                    // and no record would be skipped.
                    result += PopulateMirTable(args.Records);
                }

                // Shared by all layers. RunQueries appends QAQCRecord items and compares the count
                // with MAXQAQCRECORDS, so a cap reached during one layer stops the queries of
                // every layer after it.
                ArrayList records = new ArrayList();
                // One slot per layer. A loop ended by failure leaves later slots null, but that
                // case throws below before the array is serialized.
                WelririxType[] typeStatuses = new WelririxType[args.LayerArgsList.Count];
                for (int i = 0; i < args.LayerArgsList.Count && result.IsSuccess; i++)
                {
                    LayerArgs curLayer = args.LayerArgsList[i];
                    // The stored value is a boxed bool, so it is read through Convert.ToBoolean.
                    bBusy = Convert.ToBoolean(m_oHtBusys[curLayer.WelririxObjtype]);
                    WelririxType welririxType = new WelririxType();
                    welririxType.Type = curLayer.WelririxObjtype;
                    // Only free types are queried. A busy type gets the lock message and adds no
                    // records.
                    if (!bBusy)
                    {   
                        result += RunQueries(curLayer, records);

                        // Add the result
                        welririxType.Result = string.Format("This welririx type {0} has been Successfully processed.", curLayer.WelririxObjtype);
                    }
                    else
                    {
                        // Add the lock error result
                        welririxType.Result = string.Format("Another user has locked this layer for processing - on welririx type {0}.", curLayer.WelririxObjtype);
                    }
                    typeStatuses[i] = welririxType;
                }
                if (result.IsSuccess)
                {
                    WelririxTypes welririxTypes = new WelririxTypes();
                    welririxTypes.Items = typeStatuses;
                    // StoreToString serializes the status list. ConvertToXML does the same for the
                    // collected records, as one document.
                    xmlWelririxTypes = welririxTypes.StoreToString();
                    xml = ConvertToXML(records);
                }
                // A failure is turned into an exception so it reaches the catch block, which
                // releases every layer's lock but another user's. Without that, a failed run would
                // leave the layers locked.
                if (!result.IsSuccess)
                {
                    string sError = string.Concat("Exception in:", sMethod, result.Description);
                    throw new Exception(sError);
                }

                // Reached only when every earlier step succeeded. A fresh checker is built per
                // layer because the checkers used above were local to the lock loop.
                for (int i = 0; i < args.LayerArgsList.Count && result.IsSuccess; i++)
                {
                    LayerArgs curLayer = args.LayerArgsList[i];

                    QAQC_Base oQAQC = (QAQC_Base)m_oAssembly.CreateInstance("Welririx.GIS.QAQC_" +
                        QAQCUtilities.GetQAQCType(ServerApplication.SysConfig.Culture.Name, curLayer.WelririxObjtype, curLayer.Geomtype), true);
                    string sWelririxTableName = curLayer.WelririxTableName;
                    SchemaTable table = Utilities.GetTable(sWelririxTableName, ServerApplication.SysConfig.Culture.Name, oAccessUser);
                    if (result.IsSuccess)
                    {
                        result += oQAQC.Init(table, curLayer);
                    }
                    for (int j = 0; j < curLayer.Mappings.Count && result.IsSuccess; j++)
                    {
                        // A mapped column name is the table name and the mapping tag joined by an
                        // underscore. For example, table PARCELS with tag OWNER gives
                        // PARCELS_OWNER.
                        string sMappedColumn = string.Format("{0}_{1}", curLayer.WelririxTableName, curLayer.Mappings[j].Tag);
                        result += oQAQC.RemoveMappedColumnsByType(sMappedColumn);
                    }

                    // Each layer of a free type calls SetStatus(false), so a type shared by
                    // several layers is released once per layer.
                    if (!Convert.ToBoolean(m_oHtBusys[curLayer.WelririxObjtype]))
                        result += busyObj.SetStatus(curLayer.WelririxObjtype, false);
                }

            }
            catch (Exception ex)
            {
                // 1027 is added to result, which already holds the failure that led here.
                result += new Result(1027, ResultSeverity.ERROR, "Exception in " + sMethod + ". " + ex.Message);
                // A type that the lock loop did not reach was never locked by this call.
                for (int i = 0; i < args.LayerArgsList.Count; i++)
                {
                    LayerArgs curLayer = args.LayerArgsList[i];
                    if (m_oHtBusys.ContainsKey(curLayer.WelririxObjtype) && !Convert.ToBoolean(m_oHtBusys[curLayer.WelririxObjtype]))
                        result += busyObj.SetStatus(curLayer.WelririxObjtype, false);
                }
            }
            return result;
        }

        /// <summary>
        /// First step of a staged run. It records each layer's lock state in LayerArgs.IsLayerBusy,
        /// which steps 2 to 4 read instead of asking MIRRUNTIME again. It then locks the free
        /// types, clears their mirror records and creates their mirror columns. The flags are
        /// written to the LayerArgs objects inside args, so the later steps need those same values
        /// passed back to them.
        /// </summary>
        public Result QAQC_1_CreateQAQCMirrorColumns(GISQAQCArgs args)
        {
            Result result = Result.Success;
            string sMethod = "QAQCAndSync.CreateQAQCMirrorTables";
            IAccessUser oAccessUser = UserSecurityService.CurrentUser;
            IMIRRUNTIME busyObj = ServerApplication.NewComponent("Welririx.GIS.MIRRUNTIME", oAccessUser) as IMIRRUNTIME;
            _QAQCArgs = args;
            // Local table. Unlike PerformQAQC, this step leaves m_oHtBusys, and so BusyLayers,
            // untouched.
            Hashtable busyTable = new Hashtable();

            try
            {
                bool bBusy = false;
                for (int i = 0; i < args.LayerArgsList.Count && result.IsSuccess; i++)
                {
                    LayerArgs oLayerArgs = args.LayerArgsList[i];
                    // Several layers can share one WelririxObjtype. The first check for a type is
                    // cached because, once this loop locks that type, a second CheckStatus would
                    // report this run's own lock as busy.
                    if (busyTable.ContainsKey(oLayerArgs.WelririxObjtype) == true)
                    {
                        bBusy = Convert.ToBoolean(busyTable[oLayerArgs.WelririxObjtype]);
                        // Stored on the layer so that steps 2 to 4 see the same flag for every
                        // layer of the type.
                        oLayerArgs.IsLayerBusy = bBusy;
                    }
                    else
                    {
                        busyObj.CheckStatus(oLayerArgs.WelririxObjtype, out bBusy);
                        oLayerArgs.IsLayerBusy = bBusy;
                        busyTable.Add(oLayerArgs.WelririxObjtype, bBusy);
                    }

                    if (!bBusy)
                    {
                        // An error from SetStatus blocks Init and RemoveMirRecordsByType through
                        // the IsSuccess checks and ends the loop at the next test.
                        result += busyObj.SetStatus(oLayerArgs.WelririxObjtype, true);
                        string sWelririxTableName = oLayerArgs.WelririxTableName;

                        SchemaTable welririxTable = Utilities.GetTable(sWelririxTableName, ServerApplication.SysConfig.Culture.Name, oAccessUser);

                        IComponent comp = ServerApplication.NewComponent(welririxTable.Moniker, oAccessUser);
                        QAQC_Base oQAQC = (QAQC_Base)m_oAssembly.CreateInstance("Welririx.GIS.QAQC_" +
                            QAQCUtilities.GetQAQCType(ServerApplication.SysConfig.Culture.Name, oLayerArgs.WelririxObjtype, oLayerArgs.Geomtype), true);

                        if (result.IsSuccess)
                        {
                            result += oQAQC.Init(comp.GetTheSchemaTable(), oLayerArgs);
                        }
                        if (result.IsSuccess)
                        {
                            result += oQAQC.RemoveMirRecordsByType(oLayerArgs.WelririxObjtype);
                        }
                        result += oQAQC.CreateMirColumnsForLayer(oLayerArgs);
                    }
                }
            }
            catch (Exception ex)
            {
                result += new Result(1027, ResultSeverity.ERROR, "Exception in " + sMethod + ". " + ex.Message);
                // Only locks taken by this call are released. Layers that were already busy belong
                // to another user and are left alone, and so are layers of a type the loop did not
                // reach, which are marked busy so that step 4 leaves them alone too.
                for (int i = 0; i < args.LayerArgsList.Count; i++)
                {
                    LayerArgs curLayer = args.LayerArgsList[i];
                    curLayer.IsLayerBusy = !busyTable.ContainsKey(curLayer.WelririxObjtype) || Convert.ToBoolean(busyTable[curLayer.WelririxObjtype]);
                    if (!curLayer.IsLayerBusy)
                    {
                        result += busyObj.SetStatus(curLayer.WelririxObjtype, false);
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Second step. It loads args.Records into the mirror table in one transaction and skips
        /// the types that step 1 marked busy. It also rebuilds m_oHtBusys from the IsLayerBusy
        /// flags, so BusyLayers reflects this step's view afterwards.
        /// </summary>
        public Result QAQC_2_PopulateMirTable(GISQAQCArgs args)
        {
            long tm = Environment.TickCount;

            Result result = Result.Success;

            // Two checkers share the work. The address checker takes ADDRESS records and the base
            // checker takes every other type.
            QAQC_Base geo = (QAQC_Base)m_oAssembly.CreateInstance("Welririx.GIS.QAQC_Base", true);
            // Assigned, not added, because this call starts the result chain.
            result = geo.Init();
            QAQC_Base addr;
            addr = (QAQC_Base)m_oAssembly.CreateInstance("Welririx.GIS.QAQC_Address", true);
            result += addr.Init();

            _QAQCArgs = args;

            m_oHtBusys = new Hashtable();
            // Merges the flags of each type as an OR: once a type is stored as true it stays true.
            // Two layers of type 20 flagged false then true end as true, and flagged true then
            // false they also end as true. The loop does not run if either Init failed.
            for (int i = 0; i < args.LayerArgsList.Count && result.IsSuccess; i++)
            {
                if (m_oHtBusys.ContainsKey(args.LayerArgsList[i].WelririxObjtype))
                {
                    if (Convert.ToBoolean(m_oHtBusys[args.LayerArgsList[i].WelririxObjtype]) == false)
                    {
                        m_oHtBusys[args.LayerArgsList[i].WelririxObjtype] = args.LayerArgsList[i].IsLayerBusy;
                    }
                }
                else
                {
                    m_oHtBusys.Add(args.LayerArgsList[i].WelririxObjtype, args.LayerArgsList[i].IsLayerBusy);
                }
            }

            string sTransaction = "InsertQAQC";
            // A failed Init stops the population before a transaction is begun.
            if (result.IsSuccess)
                result += m_oProvider.BeginTransaction(sTransaction);

            if (result.IsSuccess)
            {
                try
                {
                    // Records are split so that each checker receives a single list in one call.
                    List<GISRecord> oRecordsNotType5001 = new List<GISRecord>();
                    List<GISRecord> oRecordsOfType5001 = new List<GISRecord>();

                    for (int i = 0; i < args.Records.Count && result.IsSuccess; i++)
                    {
                        GISRecord oRecord = args.Records[i];
                        // A record whose type matches no layer has no entry, so it is kept and
                        // loaded.
                        if (Convert.ToBoolean(m_oHtBusys[oRecord.Comptype]))
                            continue;
                        if (oRecord.Comptype != WelririxType.ADDRESS)
                        {
                            oRecordsNotType5001.Add(oRecord);
                        }
                        else
                        {
                            oRecordsOfType5001.Add(oRecord);
                        }
                    }
                    if (oRecordsNotType5001.Count > 0)
                    {
                        // Records of busy types were left out above, so no group holds one.
                        if (Convert.ToBoolean(m_oHtBusys[oRecordsNotType5001[0].Comptype]) == false)
                        {
                            // PopulateMirRecords takes the whole list in one call, unlike
                            // PopulateMirTable, which inserts records one by one.
                            result += geo.PopulateMirRecords(oRecordsNotType5001);
                        }
                        oRecordsNotType5001.Clear();
                    }

                    if (oRecordsOfType5001.Count > 0)
                    {
                        if (Convert.ToBoolean(m_oHtBusys[oRecordsOfType5001[0].Comptype]) == false)
                        {
                            result += addr.PopulateMirRecords(oRecordsOfType5001);
                        }
                        oRecordsOfType5001.Clear();
                    }

                    // Both lists share one transaction, so an error in either list also rolls back
                    // the rows of the other.
                    if (result.IsSuccess)
                    {
                        result += m_oProvider.Commit(sTransaction);
                    }
                    else
                    {
                        // Something is wrong
                        result += m_oProvider.Rollback(sTransaction);
                    }
                }
                catch (Exception ex)
                {
                    // An exception from either checker rolls back and adds error 0 with the
                    // exception attached.
                    result += m_oProvider.Rollback(sTransaction);
                    result += new Result(0, ResultSeverity.ERROR, "Unable to insert QAQC mirror records.", ex);
                }
            }

            // The logged count covers every record passed in, skipped ones included. The time is
            // the TickCount difference in milliseconds.
            ServerApplication.LogEntry("QAQC: QAQC2 populate Mirror Table (" + args.Records.Count + " records. "
                + (Environment.TickCount - tm) + " ms)");

            return result;
        }

        /// <summary>
        /// Third step. It runs the queries for each layer whose IsLayerBusy is false and returns
        /// the same two XML outputs as PerformQAQC. It takes and releases no locks. It sets
        /// MAXQAQCRECORDS, which stays on the instance for later calls.
        /// </summary>
        public Result QAQC_3_RunQAQC(GISQAQCArgs args, int maxQAQCResults, out string xmlWelririxTypes, out string[] xml)
        {
            Result result = Result.Success;
            string sMethod = "QAQCAndSync.RunQAQC";
            xmlWelririxTypes = "";
            xml = null;

            _QAQCArgs = args;

            try
            {
                #region QAQC
                // 0 turns the cap off in RunQueries. With a cap of 500, once 500 records are
                // collected every later layer runs no query.
                MAXQAQCRECORDS = maxQAQCResults;
                xmlWelririxTypes = "";
                xml = null;

                IAccessUser oAccessUser = UserSecurityService.CurrentUser;

                ServerApplication.NewComponent("Welririx.GIS.MIRRUNTIME", oAccessUser);

                ArrayList records = new ArrayList();
                WelririxType[] typeStatuses = new WelririxType[args.LayerArgsList.Count];
                for (int i = 0; i < args.LayerArgsList.Count && result.IsSuccess; i++)
                {
                    LayerArgs layerArgs = args.LayerArgsList[i];
                    WelririxType welririxType = new WelririxType();
                    welririxType.Type = layerArgs.WelririxObjtype;

                    // Busy layers are known from the IsLayerBusy values that step 1 wrote. No lock
                    // state is checked here.
                    if (!layerArgs.IsLayerBusy)
                    {
                        result += RunQueries(layerArgs, records);

                        // Add the result
                        welririxType.Result = string.Format("This welririx type {0} has been Successfully processed.", layerArgs.WelririxObjtype);
                    }
                    else
                    {
                        // Add the lock error result
                        welririxType.Result = string.Format("Another user has locked this layer for processing - on welririx type {0}.", layerArgs.WelririxObjtype);
                    }
                    typeStatuses[i] = welririxType;
                }

                if (result.IsSuccess)
                {
                    WelririxTypes welririxTypes = new WelririxTypes();
                    welririxTypes.Items = typeStatuses;
                    xmlWelririxTypes = welririxTypes.StoreToString();
                    xml = ConvertToXML(records);
                }
                // A failure is turned into an exception so that the catch below adds error 1027.
                // The outputs stay "" and null because serialization above was skipped.
                if (!result.IsSuccess)
                {
                    string sError = "Exception in:" + sMethod + result.Description;
                    throw new Exception(sError);
                }

                #endregion
            }
            catch (Exception ex)
            {
                result += new Result(1027, ResultSeverity.ERROR, "Exception in " + sMethod + ". " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Final step. It removes each layer's mapped columns and releases the locks that step 1
        /// took, as shown by IsLayerBusy. Release happens per layer, so a type shared by several
        /// free layers gets several SetStatus(false) calls.
        /// </summary>
        public Result QAQC_4_RemoveQAQCMirrorColumns(GISQAQCArgs args)
        {
            Result result = Result.Success;
            string sMethod = "QAQCAndSync.PerformQAQC";
            IAccessUser oAccessUser = UserSecurityService.CurrentUser;
            IMIRRUNTIME busyObj = ServerApplication.NewComponent("Welririx.GIS.MIRRUNTIME", oAccessUser) as IMIRRUNTIME;

            _QAQCArgs = args;

            try
            {
                for (int i = 0; i < args.LayerArgsList.Count && result.IsSuccess; i++)
                {
                    LayerArgs curLayer = args.LayerArgsList[i];

                    QAQC_Base oQAQC = (QAQC_Base)m_oAssembly.CreateInstance("Welririx.GIS.QAQC_" +
                        QAQCUtilities.GetQAQCType(ServerApplication.SysConfig.Culture.Name, curLayer.WelririxObjtype, curLayer.Geomtype), true);
                    string sWelririxTableName = curLayer.WelririxTableName;
                    SchemaTable table = Utilities.GetTable(sWelririxTableName, ServerApplication.SysConfig.Culture.Name, oAccessUser);
                    if (result.IsSuccess)
                    {
                        result += oQAQC.Init(table, curLayer);
                    }
                    for (int j = 0; j < curLayer.Mappings.Count && result.IsSuccess; j++)
                    {
                        // Same naming as PerformQAQC's cleanup: table name, underscore, mapping
                        // tag.
                        string sMappedColumn = string.Format("{0}_{1}", curLayer.WelririxTableName, curLayer.Mappings[j].Tag);
                        result += oQAQC.RemoveMappedColumnsByType(sMappedColumn);
                    }

                    // A layer that step 1 found busy keeps its lock, because that lock belongs to
                    // another user.
                    if (!curLayer.IsLayerBusy)
                    {
                        result += busyObj.SetStatus(curLayer.WelririxObjtype, false);
                    }
                }
            }
            catch (Exception ex)
            {
                result += new Result(1027, ResultSeverity.ERROR, "Exception in " + sMethod + ". " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Gives the name of the field that marks the current version for the record's type. Any
        /// other type gets an empty name. PerformSynchronization looks up that field and changes
        /// its SyncDirection before any repair.
        /// </summary>
        private string GetCurVersionField(GISRecord record)
        {
            switch (record.Comptype)
            {
                case WelririxType.PARCEL:
                    return "CURRPRCL";
                case WelririxType.ADDRESS:
                    return "CURRADDR";
                case WelririxType.PROPERTY_INFORMATION:
                    return "CURRPROP";
                case WelririxType.ROAD:
                    return "ISCURRENT";
                default:
                    return "";
            }

        }

        /// <summary>
        /// Repairs each record on its own. Every record gets a new empty inventory component of its
        /// type and its own transaction, which is committed when the repair succeeds and rolled
        /// back otherwise. The failure text goes into record.Result. The returned xml holds every
        /// record, repaired or not.
        /// </summary>
        public Result PerformSynchronization(GISRecordCollection oGISRecords, out string xml)
        {
            Result result = Result.Success;
            xml = "";
            string sTransaction = "GeoAdministratorUpdate";
            IAccessUser oAccessUser = UserSecurityService.CurrentUser;
            IComponent oComp = null;

            foreach (GISRecord record in oGISRecords)
            {
                // Non-address records carry COMPKEY and addresses carry ADDRKEY. The value is kept
                // so that a failed repair can put it back, since the repairs can write a new key
                // into this field.
                GISField keyField = record.FindField("COMPKEY") ?? record.FindField("ADDRKEY");
                GISField oCurrentVersionIndicator = record.FindField(GetCurVersionField(record));
                if (oCurrentVersionIndicator != null)
                {
                    // The version indicator is set to SyncDirectionType.None before any repair
                    // reads the record.
                    oCurrentVersionIndicator.SyncDirection = SyncDirectionType.None;
                }
                object key = keyField?.Value;
                try
                {
                    oComp = Utilities.BuildEmptyInventory(record.Comptype, oAccessUser, ServerApplication.SysConfig.Culture.Name);
                    ComponentBatchFlags oBatchFlags = oComp.QAQCSetBatchFlags();
                    // The transaction is begun on the component built for this record, and the
                    // commit or rollback below uses the same component and name.
                    result += oComp.BeginTransaction(sTransaction);

                    DataInconsistencyType qaqcType = record.DataInconsistencyType;

                    switch (qaqcType)
                    {
                        case DataInconsistencyType.EXTERNAL_NOT_FOUND:
                            // These cases add an error, so the record is rolled back and its
                            // Result gets the error text. No change is made.
                            result += new Result(-1, ResultSeverity.ERROR, string.Format("Must be resolved manually."));
                            break;
                        case DataInconsistencyType.GIS_ORPHAN:
                            // Extended fields are applied only after the record exists, because
                            // RepairExtendedFields loads the record by the key that
                            // CreateWelririxInventory writes back.
                            result += CreateWelririxInventory(record, oComp);
                            if (result.IsSuccess)
                            {
                                result += RepairExtendedFields(record, oComp);
                            }
                            break;
                        case DataInconsistencyType.GIS_RECORDS:
                            // The inventory row is found by the record's identifier and then
                            // updated from the record (see RepairChangedKey).
                            result += RepairChangedKey(record, oComp);
                            break;
                        case DataInconsistencyType.BAD_DATA:
                            result += RepairBadData(record, oComp);
                            break;
                        case DataInconsistencyType.NEW_XF_ASSOCINFO_FIELD:
                            result += RepairExtendedFields(record, oComp);
                            break;
                        case DataInconsistencyType.GIS_VERSION:
                            // A new inventory version is created first and its key is written into
                            // the record. RepairExtendedFields then loads the row by that key.
                            result += CreateNewVersionOfWelririxInventory(record, oComp);
                            if (result.IsSuccess)
                            {
                                result += RepairExtendedFields(record, oComp);
                            }
                            break;
                        case DataInconsistencyType.EXTERNAL_DUPLICATE:
                            result += new Result(-1, ResultSeverity.ERROR, string.Format("Must be resolved manually."));
                            break;
                        default:
                            // An unknown type throws. The catch below rolls back and writes the
                            // exception message into the record's Result.
                            throw new Exception("Invalid Data Inconsistency Type.");


                    }
                    if (result.IsSuccess)
                    {
                        result += oComp.CommitTransaction(sTransaction);
                    }
                    else
                    {
                        result += oComp.RollBackTransaction(sTransaction);
                        record.Result = result.Description;
                        // Null-conditional assignment: it is skipped when the record has neither
                        // key field.
                        keyField?.Value = key;
                    }
                    // Reset so that the next record starts from success and a failure on one
                    // record does not block the commit of the next.
                    result = Result.Success;
                }
                catch (Exception ex)
                {
                    if (oComp != null)
                    {
                        result += oComp.RollBackTransaction(sTransaction);
                    }
                    record.Result = ex.Message;
                    keyField?.Value = key;
                }
            }
            // Every record is converted, including those whose Result now holds an error message.
            QAQCRecords oQAQCRecords = new QAQCRecords();
            if (oGISRecords != null)
                ConvertToQAQCRecords(oGISRecords, oQAQCRecords);

            xml = oQAQCRecords.StoreToString();

            return result;
        }

        /// <summary>
        /// Copies each GISRecord into a QAQCRecord at the same index. Every field becomes name,
        /// value and type strings (n, v and t), with the value and the type each turned into text
        /// by ToString.
        /// </summary>
        private void ConvertToQAQCRecords(GISRecordCollection oGISRecords, QAQCRecords oQAQCRecords)
        {
            oQAQCRecords.Items = new QAQCRecord[oGISRecords.Count];

            for (int i = 0; i < oGISRecords.Count; i++)
            {
                GISRecord oGISRec = oGISRecords[i];
                QAQCRecord oQAQCRec = new QAQCRecord();
                oQAQCRec.WelririxType = oGISRec.Comptype;
                oQAQCRec.DataInconsistencyType = oGISRec.DataInconsistencyType;
                oQAQCRec.Num = oGISRec.Num;
                oQAQCRec.Result = oGISRec.Result;
                oQAQCRec.DirectionType = oGISRec.SyncDirectionType;

                QAQCFields fields = new QAQCFields();
                fields.Fields = new QAQCField[oGISRec.FieldCol.Count];
                oQAQCRec.Fields = fields;

                for (int j = 0; j < oGISRec.FieldCol.Count; j++)
                {
                    GISField oField = oGISRec.FieldCol[j];
                    QAQCField oQAQCField = new QAQCField();
                    oQAQCField.n = oField.Name;
                    oQAQCField.v = oField.Value.ToString();
                    oQAQCField.t = oField.Type.ToString();
                    oQAQCRec.Fields = fields;
                    fields.Fields[j] = oQAQCField;
                }
                oQAQCRecords.Items[i] = oQAQCRec;
            }
        }

        /// <summary>
        /// Runs the query sequence for one layer and appends its results to records. It builds the
        /// inventory component and the checker for the layer and passes the record cap to Init. It
        /// then runs the sequence once per unit type with UnitTypeFilter set, or once with no
        /// filter. Each query runs only while result succeeds, and each is timed and logged in
        /// milliseconds.
        /// </summary>
        private Result RunQueries(LayerArgs layerArgs, ArrayList records)
        {
            Result result = Result.Success;
            string sWelririxTableName = layerArgs.WelririxTableName;
            IAccessUser oAccessUser = UserSecurityService.CurrentUser;

            SchemaTable table = Utilities.GetTable(sWelririxTableName, ServerApplication.SysConfig.Culture.Name, oAccessUser);

            IComponent comp = ServerApplication.NewComponent(table.Moniker, oAccessUser);

            QAQC_Base oQAQC = (QAQC_Base)m_oAssembly.CreateInstance("Welririx.GIS.QAQC_" +
                QAQCUtilities.GetQAQCType(ServerApplication.SysConfig.Culture.Name, layerArgs.WelririxObjtype, layerArgs.Geomtype), true);
            // Copied from the stored args and passed by ref to QueryVersionSetup, which can change
            // it. The value after that call decides whether QueryChangedVersion runs and, with
            // unit types, whether the next unit type runs QueryVersionSetup at all.
            bool IsVersion = _QAQCArgs.EnableGISVersioning;

            if (result.IsSuccess)
            {
                result += oQAQC.Init(table, layerArgs, MAXQAQCRECORDS);
            }

            // The cap is checked once, before the layer starts. With a cap of 500 and 500 records
            // already collected, the layer runs no query and returns success. Records added by
            // this layer's own queries are not checked here.
            if (MAXQAQCRECORDS == 0 || records.Count < MAXQAQCRECORDS)
            {
                long tm;

                // Run the Query for each unit type - if applicable
                if (layerArgs.Unittypes.Count > 0)
                {
                    for (int i = 0; i < layerArgs.Unittypes.Count && result.IsSuccess; i++)
                    {
                        // Set on the shared checker before this pass's queries. The next pass
                        // overwrites it.
                        oQAQC.UnitTypeFilter = layerArgs.Unittypes[i].Name;
                        Unittype oUnitType = layerArgs.Unittypes[i];
                        if (result.IsSuccess)
                        {
                            if (IsVersion)
                            {
                                tm = Environment.TickCount;
                                // QueryVersionSetup can change IsVersion, and QueryChangedVersion
                                // below depends on it.
                                result += oQAQC.QueryVersionSetup(comp, layerArgs.Mappings, records, ref IsVersion);
                                ServerApplication.LogEntry("QAQC: Query Version Setup (" + (Environment.TickCount - tm) + " ms)");
                            }
                        }

                        // The order is GIS orphans, changed keys, changed versions, bad data,
                        // extended fields, then inventory orphans. A failure skips the rest of the
                        // pass and, through the loop condition, every later unit type.
                        if (result.IsSuccess)
                        {
                            tm = Environment.TickCount;
                            result += oQAQC.QueryGISOrphans(comp, records);
                            ServerApplication.LogEntry("QAQC: Query GIS Orphans (" + (Environment.TickCount - tm) + " ms)");
                        }
                        if (result.IsSuccess)
                        {
                            tm = Environment.TickCount;
                            result += oQAQC.QueryChangedKey(comp, records);
                            ServerApplication.LogEntry("QAQC: Query Changed Key (" + (Environment.TickCount - tm) + " ms)");
                        }
                        if (result.IsSuccess)
                        {
                            if (IsVersion)
                            {
                                tm = Environment.TickCount;
                                result += oQAQC.QueryChangedVersion(comp, records);
                                ServerApplication.LogEntry("QAQC: Query Changed Version (" + (Environment.TickCount - tm) + " ms)");
                            }
                        }
                        if (result.IsSuccess)
                        {
                            tm = Environment.TickCount;
                            result += oQAQC.QueryBadData(comp, records);
                            ServerApplication.LogEntry("QAQC: Query Bad Data (" + (Environment.TickCount - tm) + " ms)");
                        }
                        if (result.IsSuccess)
                        {
                            tm = Environment.TickCount;
                            result += oQAQC.QueryExtendedField(comp, layerArgs.Mappings, records);
                            ServerApplication.LogEntry("QAQC: Query Extended Fields (" + (Environment.TickCount - tm) + " ms)");
                        }
                        if (result.IsSuccess)
                        {
                            tm = Environment.TickCount;
                            result += oQAQC.QueryWelririxOrphans(comp, records);
                            ServerApplication.LogEntry("QAQC: Query Welririx Orphans (" + (Environment.TickCount - tm) + " ms)");
                        }
                    }
                }
                else
                {
                    // Without unit types the same order runs once, and no UnitTypeFilter is set.
                    if (result.IsSuccess)
                    {
                        if (IsVersion)
                        {
                            tm = Environment.TickCount;
                            result += oQAQC.QueryVersionSetup(comp, layerArgs.Mappings, records, ref IsVersion);
                            ServerApplication.LogEntry("QAQC: Query Version Setup (" + (Environment.TickCount - tm) + " ms)");
                        }
                    }
                    if (result.IsSuccess)
                    {
                        tm = Environment.TickCount;
                        result += oQAQC.QueryGISOrphans(comp, records);
                        ServerApplication.LogEntry("QAQC: Query GIS Orphans (" + (Environment.TickCount - tm) + " ms)");
                    }
                    if (result.IsSuccess)
                    {
                        tm = Environment.TickCount;
                        result += oQAQC.QueryChangedKey(comp, records);
                        ServerApplication.LogEntry("QAQC: Query Changed Key (" + (Environment.TickCount - tm) + " ms)");
                    }
                    if (result.IsSuccess)
                    {
                        if (IsVersion)
                        {
                            tm = Environment.TickCount;
                            result += oQAQC.QueryChangedVersion(comp, records);
                            ServerApplication.LogEntry("QAQC: Query Changed Version (" + (Environment.TickCount - tm) + " ms)");
                        }
                    }
                    if (result.IsSuccess)
                    {
                        tm = Environment.TickCount;
                        result += oQAQC.QueryBadData(comp, records);
                        ServerApplication.LogEntry("QAQC: Query Bad Data (" + (Environment.TickCount - tm) + " ms)");
                    }
                    if (result.IsSuccess)
                    {
                        tm = Environment.TickCount;
                        result += oQAQC.QueryExtendedField(comp, layerArgs.Mappings, records);
                        ServerApplication.LogEntry("QAQC: Query Extended Fields (" + (Environment.TickCount - tm) + " ms)");
                    }
                    // Here QueryWelririxOrphans runs only for point datasets. The unit-type branch
                    // above has no such condition.
                    if (result.IsSuccess && layerArgs.Datasettype == QAQCDataSetType.Point)
                    {
                        tm = Environment.TickCount;
                        result += oQAQC.QueryWelririxOrphans(comp, records);
                        ServerApplication.LogEntry("QAQC: Query Welririx Orphans (" + (Environment.TickCount - tm) + " ms)");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the record's values into the existing inventory row. SetPrimaryKey takes the key
        /// from ADDRKEY or COMPKEY, LoadByKey reads the row, record.UpdateComponent applies the
        /// record to the component, Update saves it, and UpdateGISRecord applies the saved
        /// component back to the record. Any exception becomes error 1023.
        /// </summary>
        private Result RepairExtendedFields(GISRecord record, IComponent oComp)
        {
            Result result = Result.Success;
            string sMethod = "QAQCAndSync.RepairExtendedFields";
            try
            {
                IAccessUser oAccessUser = UserSecurityService.CurrentUser;
                #region Update the Welririx Inventory
                result += SetPrimaryKey(record, oComp);
                // LoadByKey still runs when SetPrimaryKey failed. That error is already in result,
                // so the update below is skipped.
                result += oComp.LoadByKey();
                if (result.IsSuccess)
                {
                    result += record.UpdateComponent(oComp);
                    if (result.IsSuccess)
                    {
                        result += oComp.Update();
                    }

                    if (result.IsSuccess)
                    {
                        result += record.UpdateGISRecord(oComp);
                    }
                }
                #endregion Update the Welririx Inventory
            }
            catch (Exception ex)
            {
                result += new Result(1023,
                    ResultSeverity.ERROR, "Exception in " + sMethod + ". " + ex.Message);
            }


            return result;
        }
        /// <summary>
        /// Loads the inventory row by key and decides which side's values are kept. For a row whose
        /// Version is above 1, the identifier, or every field for addresses, is set to take the
        /// inventory's value. If the record's own direction is GISFeature, the record is applied to
        /// the component, the identifiers are set, addresses are validated against the address map
        /// and the row is saved. Exceptions become error 1022.
        /// </summary>
        private Result RepairBadData(GISRecord record, IComponent oComp)
        {
            Result result = Result.Success;
            string sMethod = "QAQCAndSync.RepairBadData";
            try
            {
                IAccessUser oAccessUser = UserSecurityService.CurrentUser;
                SetPrimaryKey(record, oComp);
                result += oComp.LoadByKey();
                if (result.IsSuccess)
                {
                    switch (record.Comptype)
                    {
                        case WelririxType.PARCEL:
                            IParcel oParcel = oComp as IParcel;
                            // The UNITID field is switched to inventory direction and given the
                            // inventory's ID, so the GIS side takes the versioned identifier. This
                            // uses PRCLID for parcels, PROPID for property and UNITID for roads.
                            if (oParcel.Version > 1)
                            {
                                GISField field = record.FindField("UNITID");
                                if (field != null)
                                {
                                    field.SyncDirection = SyncDirectionType.WelririxInventory;
                                    field.Value = oComp.GetDataValue("PRCLID");
                                }
                            }
                            break;
                        case WelririxType.ADDRESS:
                            IAddress oAddress = oComp as IAddress;
                            if (oAddress.Version > 1)
                            {
                                // For addresses, every field is switched, not only the identifier.
                                foreach (GISField field in record.FieldCol)
                                {
                                    field.SyncDirection = SyncDirectionType.WelririxInventory;
                                }
                            }
                            break;
                        case WelririxType.PROPERTY_INFORMATION:
                            IPropertyInformation oProp = oComp as IPropertyInformation;
                            if (oProp.Version > 1)
                            {
                                GISField field = record.FindField("UNITID");
                                if (field != null)
                                {
                                    field.SyncDirection = SyncDirectionType.WelririxInventory;
                                    field.Value = oComp.GetDataValue("PROPID");
                                }
                            }
                            break;
                        case WelririxType.ROAD:
                            IRoadway oRoadway = oComp as IRoadway;
                            if (oRoadway.Version > 1)
                            {
                                GISField field = record.FindField("UNITID");
                                if (field != null)
                                {
                                    field.SyncDirection = SyncDirectionType.WelririxInventory;
                                    field.Value = oComp.GetDataValue("UNITID");
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    // Only GISFeature records change the inventory row. With any other direction,
                    // the record is only refreshed from the component below.
                    if (result.IsSuccess && record.SyncDirectionType == SyncDirectionType.GISFeature)
                    {
                        result += record.UpdateComponent(oComp);
                        // SetPrimaryValues runs after UpdateComponent, so its identifier writes
                        // come last.
                        result += SetPrimaryValues(record, oComp);

                        if (oComp is IAddress)
                        {
                            AddressMap map = AddressMapService.LoadAddressMap();
                            // An address must pass the address map's required-field check before
                            // Update runs.
                            result += map.ValidateRequiredFields((IAddress)oComp);
                        }

                        if (result.IsSuccess)
                        {
                            result += oComp.Update();
                        }
                    }

                    if (result.IsSuccess)
                    {
                        // Runs for every direction once the earlier steps succeeded, so the record
                        // ends up holding the component's values.
                        result += record.UpdateGISRecord(oComp);
                    }
                }
            }
            catch (Exception ex)
            {
                result += new Result(1022,
                    ResultSeverity.ERROR, "Exception in " + sMethod + ". " + ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Finds the inventory row by its identifier instead of its key. SetPrimaryValues writes
        /// the record's ID values into the component, LoadByID reads the row they match, and that
        /// row is updated from the record and then applied back to it. Exceptions become error
        /// 1020.
        /// </summary>
        private Result RepairChangedKey(GISRecord record, IComponent oComp)
        {
            Result result = Result.Success;

            string sMethod = "QAQCAndSync.RepairChangedKey";

            try
            {
                IAccessUser oAccessUser = UserSecurityService.CurrentUser;
                #region Update the Welririx Inventory
                result += SetPrimaryValues(record, oComp);
                if (result.IsSuccess)
                {
                    result += oComp.LoadByID();
                    if (result.IsSuccess)
                    {
                        result += record.UpdateComponent(oComp);
                        if (result.IsSuccess)
                        {
                            result += oComp.Update();
                        }

                        if (result.IsSuccess)
                        {
                            result += record.UpdateGISRecord(oComp);
                        }
                    }
                }
                #endregion Update the Welririx Inventory

            }
            catch (Exception ex)
            {
                result += new Result(1020,
                    ResultSeverity.ERROR, "Exception in " + sMethod + ". " + ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Creates a new version of the inventory row that the record's ID points to and writes the
        /// new key into the record's COMPKEY, or ADDRKEY for addresses. If LoadByID finds no row,
        /// nothing is versioned and the result stays successful. Types without a case here are also
        /// left unchanged.
        /// </summary>
        private Result CreateNewVersionOfWelririxInventory(GISRecord record, IComponent oComp)
        {
            Result result = Result.Success;
            string sMethod = "QAQCAndSync.CreateNewVersionOfWelririxInventory";
            try
            {
                result += SetPrimaryValues(record, oComp);
                result += oComp.LoadByID();
                // IsNoDataFound is checked apart from IsSuccess because a lookup that finds
                // nothing can still report success.
                if (result.IsSuccess && !result.IsNoDataFound)
                {
                    #region Version Welririx Inventory
                    switch (record.Comptype)
                    {
                        case WelririxType.PARCEL:
                            IParcel oParcel = oComp as IParcel;
                            IParcel oParcelNew = null;
                            result += oParcel.CreateNewVersion(out oParcelNew);
                            if (result.IsSuccess)
                            {
                                // CopyFrom fills the caller's component from the new version, so
                                // oComp, which the caller keeps using, now describes that version.
                                result += oComp.CopyFrom(oParcelNew, false, true);
                                if (result.IsSuccess)
                                {
                                    GISField field = record.FindField("COMPKEY");
                                    if (field != null)
                                    {
                                        field.Value = oParcelNew.ParcelKey;
                                    }
                                }
                            }
                            break;
                        case WelririxType.PROPERTY_INFORMATION:
                            IPropertyInformation oPropInfo = oComp as IPropertyInformation;
                            IPropertyInformation oPropInfoNew = null;
                            result += oPropInfo.CreateNewVersion(out oPropInfoNew);
                            if (result.IsSuccess)
                            {
                                result += oComp.CopyFrom(oPropInfoNew, false, true);
                                if (result.IsSuccess)
                                {
                                    GISField field = record.FindField("COMPKEY");
                                    if (field != null)
                                    {
                                        field.Value = oPropInfoNew.PropertyKey;
                                    }
                                }
                            }
                            break;
                        case WelririxType.ADDRESS:
                            IAddress oAddress = oComp as IAddress;
                            IAddress oAddressNew = null;
                            result += oAddress.CreateNewVersion(out oAddressNew);
                            if (result.IsSuccess)
                            {
                                result += oComp.CopyFrom(oAddressNew, false, true);
                                if (result.IsSuccess)
                                {
                                    GISField field = record.FindField("ADDRKEY");
                                    if (field != null)
                                    {
                                        field.Value = oAddressNew.AddressKey;
                                    }
                                }
                            }
                            break;
                        case WelririxType.ROAD:
                            IRoadway oRoadway = oComp as IRoadway;
                            // Roadways are versioned by VersionRoadway, with copy options read
                            // from the status code filters, instead of by CreateNewVersion.
                            VersionDetails oVersionDetail = new VersionDetails();

                            try
                            {
                                StatusCodeFilters oStatusFilters = new StatusCodeFilters();
                                oStatusFilters.Load();

                                // Each option is a bit test: a flag is true only when its bit is
                                // set in RoadwayVersioningOptions. Options with only the
                                // attributes and lanes bits set therefore copy attributes and
                                // lanes and nothing else.
                                oVersionDetail.CopyAttributes = ((oStatusFilters.RoadwayVersioningOptions & (long)RoadwayRelativeVersioningOptions.COPY_ATTRIBUTES) == (long)RoadwayRelativeVersioningOptions.COPY_ATTRIBUTES);
                                oVersionDetail.CopyAssets = ((oStatusFilters.RoadwayVersioningOptions & (long)RoadwayRelativeVersioningOptions.COPY_ASSETS) == (long)RoadwayRelativeVersioningOptions.COPY_ASSETS);
                                oVersionDetail.CopyDistanceMarkers = ((oStatusFilters.RoadwayVersioningOptions & (long)RoadwayRelativeVersioningOptions.COPY_DISTANCE_MARKERS) == (long)RoadwayRelativeVersioningOptions.COPY_DISTANCE_MARKERS);
                                oVersionDetail.CopyElements = ((oStatusFilters.RoadwayVersioningOptions & (long)RoadwayRelativeVersioningOptions.COPY_ELEMENTS) == (long)RoadwayRelativeVersioningOptions.COPY_ELEMENTS);
                                oVersionDetail.CopyLanes = ((oStatusFilters.RoadwayVersioningOptions & (long)RoadwayRelativeVersioningOptions.COPY_LANES) == (long)RoadwayRelativeVersioningOptions.COPY_LANES);
                                oVersionDetail.CopyMarkings = ((oStatusFilters.RoadwayVersioningOptions & (long)RoadwayRelativeVersioningOptions.COPY_MARKINGS) == (long)RoadwayRelativeVersioningOptions.COPY_MARKINGS);
                            }
                            catch (System.Exception Ex)
                            {
                                // Failing to load the options adds error 1020, which skips the
                                // versioning below.
                                result += new Result(1020, ResultSeverity.ERROR, "Exception in " + sMethod + ". " + Ex.Message);
                            }

                            if (result.IsSuccess)
                            {
                                result += oRoadway.VersionRoadway(oRoadway, oVersionDetail);
                                if (result.IsSuccess)
                                {
                                    GISField field = record.FindField("COMPKEY");
                                    if (field != null)
                                    {
                                        // The key comes from oRoadway's asset after
                                        // VersionRoadway. No CopyFrom is done for roads.
                                        field.Value = oRoadway.Asset.AssetKey;
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    #endregion Version Welririx Inventory
                }
            }
            catch (Exception ex)
            {
                result += new Result(1020,
                    ResultSeverity.ERROR, "Exception in " + sMethod + ". " + ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Adds a new inventory row built from the record and writes its key back into the record.
        /// Foreign-key columns get placeholders, the identifier values come from SetPrimaryValues,
        /// addresses are validated, a LoadByID check refuses a row that already exists, and Add
        /// inserts the row. Errors, including the duplicate, become error 1020.
        /// </summary>
        private Result CreateWelririxInventory(GISRecord record, IComponent oComp)
        {
            Result result = Result.Success;
            string sMethod = "QAQCAndSync.CreateWelririxInventory";
            try
            {
                IAccessUser oAccessUser = UserSecurityService.CurrentUser;

                SchemaTable oTable = oComp.GetTheSchemaTable();
                // Each column with a non-empty foreign key gets a placeholder: integer columns get
                // 1 and string columns an empty string, while other types are left as they are.
                // SetPrimaryValues runs afterwards and can overwrite these values.
                foreach (SchemaColumn col in oTable.Columns)
                {
                    if (col.FKey != null && col.FKey != "")
                    {
                        if (col.IsInteger)
                        {
                            oComp.SetDataValue(col.Name, 1);
                        }
                        else if (col.IsString)
                        {
                            oComp.SetDataValue(col.Name, "");
                        }
                    }
                }
                result += SetPrimaryValues(record, oComp);

                if (oComp is IAddress)
                {
                    AddressMap map = AddressMapService.LoadAddressMap();
                    result += map.ValidateRequiredFields((IAddress)oComp);
                }

                #region Create the Welririx Inventory
                if (result.IsSuccess)
                {
                    #region ParcelID Validation

                    // Retrieve the Lookup Record from the Database
                    if (result.IsSuccess)
                    {
                        // The check uses its own result so that a lookup finding nothing does not
                        // alter result. Only a successful lookup that returns data stops the
                        // insert.
                        Result tmpResult = Result.Success;
                        tmpResult += oComp.LoadByID();
                        if (tmpResult.IsSuccess && !tmpResult.IsNoDataFound)
                        {
                            // If this record already exists, we do not create it.  
                            // Return error result.
                            throw new Exception("Same welririx inventory has been found.");
                        }

                        if (result.IsSuccess)
                        {
                            if (result.IsSuccess)
                            {
                                result += oComp.Add();
                            }

                            if (result.IsSuccess)
                            {
                                // CreateEndPoints reads this value back from its temporary record,
                                // so this write-back is what gives new end points their key.
                                GISField oKeyField = record.FindField("COMPKEY") ?? record.FindField("ADDRKEY");
                                if (oKeyField != null)
                                    oKeyField.Value = oComp.PrimaryKey;
                            }
                        }
                    }
                    #endregion ParcelID Validation
                }
                #endregion Create the Welririx Inventory

            }
            catch (Exception ex)
            {
                result += new Result(1020,
                    ResultSeverity.ERROR, "Exception in " + sMethod + ". " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Compares the updated address with the original and fails with error 1022 when any
        /// changed column is one of the address's field names. The names are listed by CommonID and
        /// joined by commas. For example, changes to two such columns with CommonIDs X and Y give
        /// "X,Y" once the trailing comma is trimmed. Non-address components pass.
        /// </summary>
        private Result CheckForAddressTruncation(IComponent original, IComponent updated)
        {
            Result oResult = Result.Success;

            if (original is IAddress)
            {
                AddressMap map = AddressMapService.LoadAddressMap();

                string sTruncatedFields = String.Empty;

                List<string> oFields = new List<string>(((IAddress)original).GetAddressFieldNames());

                IEnumerable<ComparisonResult> oUpdated = updated.Compare(original);

                SchemaTable table = original.GetTheSchemaTable();

                foreach (ComparisonResult result in oUpdated)
                {
                    // Comparison results are named by CommonID, so each is mapped back to its
                    // column before it is matched against the address field names.
                    SchemaColumn column = table.Columns.GetByCommonId(result.Name);

                    if (oFields.Contains(column.Name))
                        sTruncatedFields += String.Format("{0},", column.CommonID);
                }

                if (sTruncatedFields != String.Empty)
                {
                    oResult += new Result(1022, ResultSeverity.ERROR, String.Format("Following fields must be empty to sync this address type: {0}", sTruncatedFields.TrimEnd(",".ToCharArray())));
                }
            }

            return oResult;
        }

        /// <summary>
        /// For address records, checks that each field the address map requires for the record's
        /// address type holds a value. The type comes from ADDRTYPE, or is "A" when that field is
        /// absent. GPSX and GPSY are exempt, and each empty field adds its own -1 result naming the
        /// GIS field. Other types pass.
        /// </summary>
        private Result VerifyRequiredFieldsFromMapping(GISRecord record)
        {
            Result oResult = Result.Success;

            if (record.Comptype == WelririxType.ADDRESS)
            {
                GISField field = record.FindField("ADDRTYPE");
                AddressMap map = AddressMapService.LoadAddressMap();
                string sType = (field != null) ? Convert.ToString(field.Value) : "A";

                List<AddressMapping> required = map.GetRequired(sType);

                foreach (AddressMapping item in required)
                {
                    GISField oGISField = record.FindField(item.GetMirrorDBColumn());
                    if (oGISField.Name == "GPSX" || oGISField.Name == "GPSY")
                        continue;

                    if (String.IsNullOrEmpty(Convert.ToString(oGISField.Value)))
                        oResult += new Result(-1, String.Format("{0}{1}", item.GISField, " is a required field for new address records and must contain a value."));
                }
            }

            return oResult;
        }

        /**
         * This function is used whenever we want to update a Welririx Inventory
         * record's primary key based on the information in the Mirror database.
         */
        private Result SetPrimaryKey(GISRecord record, IComponent oComp)
        {
            Result result = Result.Success;
            string sMethod = "QAQCAndSync.SetPrimaryKey";
            try
            {
                List<GISField> oFieldCol = record.FieldCol;

                GISField pkField;

                // Addresses are keyed by ADDRKEY and every other type by COMPKEY, the same choice
                // PerformSynchronization makes when it saves the key.
                if (record.Comptype == WelririxType.ADDRESS)
                {
                    pkField = record.FindField("ADDRKEY");
                }
                else
                {
                    pkField = record.FindField("COMPKEY");
                }

                // A missing key field or a value that Convert.ToInt32 cannot convert throws. The
                // exception becomes error 1021 and is also written into the record's Result.
                oComp.PrimaryKey = Convert.ToInt32(pkField.Value);
            }
            catch (Exception e)
            {
                result += new Result(1021, ResultSeverity.ERROR, "Exception in " + sMethod + ". " + e.Message);
                record.Result = e.Message;
            }
            return result;
        }

        /**
         * Given a populated GISRecord and a Welririx Inventory object, sets the
         * primary values of the latter so that the object can be saved to the database.
         */
        private Result SetPrimaryValues(GISRecord record, IComponent oComp)
        {
            Result result = Result.Success;
            List<GISField> oFieldCol = record.FieldCol;
            GISField field;

            // Chooses a branch by type number. Generic types from 1000 up to 4999 first get
            // COMPTYPE written and are then mapped by class: class 1 becomes 999, class 2 becomes
            // 998 and class 3 becomes 997. For example, type 1500 of class 2 takes the end-point
            // branch of 998, while a generic type of any other class keeps its own number.
            int classType = -1;
            int curType = record.Comptype;
            if (record.Comptype >= 1000 && record.Comptype < 5000)
            {
                oComp.SetDataValue("COMPTYPE", record.Comptype);
                classType = Utilities.GetClassFromGenericCompType(curType);

                switch (classType)
                {
                    case 1:
                        curType = 999;
                        break;
                    case 2:
                        curType = 998;
                        break;
                    case 3:
                        curType = 997;
                        break;
                }
            }

            // Types listed together get the same handling. A type in no list throws, and each
            // caller's catch turns that into an error result.
            switch (curType)
            {
                case 3:
                case 4:
                case 12:
                case 13:
                case 14:
                case 15:
                case 16:
                case 18:
                case 19:
                case 20:
                case 22:
                case 23:
                case 24:
                case 25:
                case 29:
                case 30:
                case 32:
                case 34:
                case 35:
                case 36:
                case 37:
                case 38:
                case 40:
                case 42:
                case 43:
                case 44:
                case 45:
                case 46:
                case 48:
                case 49:
                case 66:
                case 67:
                case 69:
                case 70:
                case 72:
                case 73:
                case 74:
                case 75:
                case 77:
                case 78:
                case 79:
                case 80:
                case 82:
                case 83:
                case 84:
                case 86:
                case 87:
                case 88:
                case 90:
                case 91:
                case 92:
                case 93:
                case 94:
                case 95:
                case 96:
                case 97:
                case 98:
                case 99:
                case 102:
                case 103:
                case 104:
                case 105:
                case 106:
                case 107:
                case 108:
                case 109:
                case 110:
                case 111:
                case 112:
                case 113:
                case 114:
                case 115:
                case 116:
                case 117:
                case 118:
                case 119:
                case 120:
                case 121:
                case 999:
                    // Single identifier: the UNITID value goes to the ID property. A record
                    // without UNITID throws here.
                    field = record.FindField("UNITID");
                    result += oComp.SetProperty("ID", field.Value);
                    break;


                case 21:
                case 28:
                case 31:
                case 41:
                case 81:
                case 998:
                    // Assets with two end points. CreateEndPoints finds or creates both end
                    // components and returns their keys and types. These are set on the asset
                    // before its two end assets and two type objects are loaded by key.
                    IBaseAsset oBaseAsset = (IBaseAsset)oComp;
                    int iKey_UnitID1 = 0, iKey_UnitID2 = 0, iAssetType_UnitID1 = 0, iAssetType_UnitID2 = 0;

                    result += CreateEndPoints(record, ref iKey_UnitID1, ref iKey_UnitID2, ref iAssetType_UnitID1, ref iAssetType_UnitID2);
                    if (result.IsSuccess)
                    {
                        oBaseAsset.UnitIDAsset.AssetKey = iKey_UnitID1;
                        oBaseAsset.UnitID2Asset.AssetKey = iKey_UnitID2;

                        oBaseAsset.UnitIDType.AssetType = iAssetType_UnitID1;
                        oBaseAsset.UnitID2Type.AssetType = iAssetType_UnitID2;


                        field = record.FindField("UNITID");
                        if (field != null)
                        {
                            oBaseAsset.ID = (string)field.Value;
                        }

                        field = record.FindField("UNITID2");
                        if (field != null)
                        {
                            oBaseAsset.ID2 = (string)field.Value;
                        }
                    }

                    if (result.IsSuccess)
                    {
                        result += oBaseAsset.UnitIDAsset.LoadByKey();
                    }
                    if (result.IsSuccess)
                    {
                        result += oBaseAsset.UnitIDType.LoadByKey();
                    }
                    if (result.IsSuccess)
                    {
                        result += oBaseAsset.UnitID2Asset.LoadByKey();
                    }
                    if (result.IsSuccess)
                    {
                        result += oBaseAsset.UnitID2Type.LoadByKey();
                    }

                    // The parallel line number is kept only when it is one character long, and
                    // otherwise a single space is stored. "A" stays "A", while "AB" or "" become "
                    // ".
                    field = record.FindField("PARLINENO");
                    if (field != null)
                    {
                        string strParallelLine = (string)field.Value;
                        if (strParallelLine.Length == 1)
                            oBaseAsset.SetProperty("ParallelLineNumber", field.Value);
                        else
                            oBaseAsset.SetProperty("ParallelLineNumber", " ");
                    }

                    break;

                case 26:
                case 33:
                case 85:
                    field = record.FindField("UNITID");
                    result += oComp.SetProperty("ID", field.Value);
                    break;

                // Two identifiers and a parallel line number, each set only when its field is
                // present. Unlike the end-point branch, no end components are looked up or
                // created.
                case 68:
                case 89:
                case 997:
                    field = record.FindField("UNITID");
                    if (field != null)
                    {
                        result += oComp.SetProperty("ID", field.Value);
                    }
                    field = record.FindField("UNITID2");
                    if (field != null)
                    {
                        result += oComp.SetProperty("ID2", field.Value);
                    }

                    field = record.FindField("PARLINENO");
                    if (field != null)
                    {
                        string strParallelLine = (string)field.Value;
                        if (strParallelLine.Length == 1)
                            result += oComp.SetProperty("ParallelLineNumber", field.Value);
                        else
                            result += oComp.SetProperty("ParallelLineNumber", " ");
                    }
                    break;

                case WelririxType.ROAD:
                    field = record.FindField("UNITID");
                    result += oComp.SetProperty("ID", field.Value);
                    break;

                case 101:
                    break;

                case WelririxType.ADDRESS:
                    // Addresses take all their values through QAQCUtilities.AssignAddress.
                    result += PopulateAddress(record, oComp);
                    break;

                case WelririxType.PROPERTY_INFORMATION:
                    field = record.FindField("UNITID");
                    // Property information and parcels write the identifier as a data value
                    // (PROPID or PRCLID) and not through SetProperty.
                    oComp.SetDataValue("PROPID", field.Value);
                    break;


                case WelririxType.PARCEL:
                    field = record.FindField("UNITID");
                    oComp.SetDataValue("PRCLID", field.Value);
                    break;

                default:
                    throw new Exception("Invalid welririx type.");
            }

            return result;

        }

        /**
         * Populates an address extension with the required fields from the
         * ADDRESS table, with the correct data.
         */
        private Result PopulateAddress(GISRecord record, IComponent oComp)
        {
            Result result = Result.Success;
            IAddress oAddress = oComp as IAddress;

            result += QAQCUtilities.AssignAddress(record, ref oAddress);

            return result;
        }

        /**
         * Ensures the existence of two components specified in the MAINCOMP field
         * of the GISRecord.  If they do not exist, this function creates them
         * with the UNITID specified in the GISRecord.
         */
        private Result CreateEndPoints(GISRecord record, ref int key1, ref int key2, ref int comptype1, ref int comptype2)
        {
            Result result = Result.Success;
            string sMethod = "QAQCAndSync.CreateEndPoints";
            IAccessUser oAccessUser = UserSecurityService.CurrentUser;

            try
            {
                #region MAINCOMP1 / UNITID
                // Each end builds a temporary record for CreateWelririxInventory, which reads the
                // identifier from UNITID through SetPrimaryValues. The first end reuses the
                // record's own UNITID field object, and the second end gets a new UNITID field
                // that holds UNITID2's value.
                GISRecord unitid1 = new GISRecord();
                GISRecord unitid2 = new GISRecord();

                IBaseAsset oMainComp1;
                GISField field = record.FindField("MAINCOMP1");
                if (field != null)
                {
                    // The component is built for the type held in MAINCOMP1 and is then looked up
                    // by the UNITID value.
                    oMainComp1 = (IBaseAsset)Utilities.BuildEmptyInventory(Converter.CastToInt(field.Value), oAccessUser, ServerApplication.SysConfig.Culture.Name);
                    unitid1.Comptype = Converter.CastToInt(field.Value);
                    unitid1.FieldCol.Add(new GISField("COMPTYPE", Converter.CastToInt(field.Value)));
                    // The temporary record starts with COMPKEY 0, and CreateWelririxInventory
                    // replaces it with the new key that is read back below.
                    unitid1.FieldCol.Add(new GISField("COMPKEY", 0));
                }
                else
                {
                    // A missing MAINCOMP or UNITID field throws, and the catch turns that into
                    // error 1025.
                    throw new Exception("Couldn't find field {MAINCOMP1}.");
                }
                field = record.FindField("UNITID");
                if (field != null)
                {
                    result += oMainComp1.SetProperty("ID", field.Value);
                    unitid1.FieldCol.Add(field);
                }
                else
                {
                    throw new Exception("Couldn't find field {UNITID}.");
                }

                // A separate result keeps a lookup that finds nothing from failing the end point.
                // Only a failed lookup is added to result.
                Result tmpResult1 = Result.Success;
                tmpResult1 += oMainComp1.LoadByID();
                if (result.IsSuccess && tmpResult1.IsSuccess)
                {
                    // No row has that ID, so a new end component is created from the temporary
                    // record and its key is read back from COMPKEY.
                    if (tmpResult1.IsNoDataFound)
                    {
                        IComponent oNew = Utilities.BuildEmptyInventory(Converter.CastToInt(record.FindField("MAINCOMP1").Value),
                            oAccessUser, ServerApplication.SysConfig.Culture.Name);

                        // The flags that QAQCSetBatchFlags returns are put back on the new
                        // component after CreateWelririxInventory.
                        ComponentBatchFlags oBatchFlags = oNew.QAQCSetBatchFlags();

                        result += CreateWelririxInventory(unitid1, oNew);

                        oNew.BatchFlags = oBatchFlags;

                        if (result.IsSuccess)
                        {
                            key1 = (int)unitid1.FindField("COMPKEY").Value;
                            comptype1 = (int)unitid1.FindField("COMPTYPE").Value;
                        }
                    }
                    else
                    {
                        // The end component already exists, so its own asset key and type are
                        // returned.
                        key1 = oMainComp1.AssetKey;
                        comptype1 = oMainComp1.AssetType.AssetType;
                    }
                }
                else
                    result += tmpResult1;
                #endregion MAINCOMP1 / UNITID

                #region MAINCOMP2 / UNITID2
                IBaseAsset oMainComp2;
                field = record.FindField("MAINCOMP2");
                if (field != null)
                {
                    oMainComp2 = (IBaseAsset)Utilities.BuildEmptyInventory(Converter.CastToInt(field.Value), oAccessUser, ServerApplication.SysConfig.Culture.Name);
                    unitid2.Comptype = Converter.CastToInt(field.Value);
                    unitid2.FieldCol.Add(new GISField("COMPTYPE", Converter.CastToInt(field.Value)));
                    unitid2.FieldCol.Add(new GISField("COMPKEY", 0));
                }
                else
                {
                    throw new Exception("Couldn't find field {MAINCOMP2}.");
                }
                field = record.FindField("UNITID2");
                if (field != null)
                {
                    result += oMainComp2.SetProperty("ID", field.Value);
                    // Stored under the name UNITID because SetPrimaryValues reads that name for
                    // the new end component.
                    unitid2.FieldCol.Add(new GISField("UNITID", (string)field.Value));
                }
                else
                {
                    throw new Exception("Couldn't find field {UNITID2}.");
                }

                Result tmpResult2 = Result.Success;
                tmpResult2 = oMainComp2.LoadByID();
                if (result.IsSuccess && tmpResult2.IsSuccess)
                {
                    if (tmpResult2.IsNoDataFound)
                    {
                        IComponent oNew = Utilities.BuildEmptyInventory(Converter.CastToInt(record.FindField("MAINCOMP2").Value),
                            oAccessUser, ServerApplication.SysConfig.Culture.Name);
                        ComponentBatchFlags oBatchFlags = oNew.QAQCSetBatchFlags();

                        result += CreateWelririxInventory(unitid2, oNew);

                        oNew.BatchFlags = oBatchFlags;

                        if (result.IsSuccess)
                        {
                            key2 = (int)unitid2.FindField("COMPKEY").Value;
                            comptype2 = (int)unitid2.FindField("COMPTYPE").Value;
                        }
                    }
                    else
                    {
                        key2 = oMainComp2.AssetKey;
                        comptype2 = oMainComp2.AssetType.AssetType;
                    }
                }
                else
                    result += tmpResult2;
                #endregion MAINCOMP2 / UNITID2
            }
            catch (Exception ex)
            {
                result += new Result(1025, ResultSeverity.ERROR, "Exception in " + sMethod + ". "
                    + ex.Message);
            }
            return result;
        }

        private Result CheckMirColumnExist(MirTable mTbl, string sColumnName, out bool bExist)
        {
            Result result = new Result();
            bExist = false;
            string sMethod = "QAQCAndSync.CheckMirColumnExist";
            return result;

        }


        /// <summary>
        /// Returns the data factory's result and the engine it gives for m_oProvider.
        /// </summary>
        private Result GetAnEngine(out IDataEngine oEngine)
        {
            Result result = new Result();
            oEngine = null;
            if (result.IsSuccess)
            {
                result = DataFactory.GetInstance().GetEngine(m_oProvider,
                    out oEngine);
            }
            return result;
        }
        /// <summary>
        /// Puts every collected record into one QAQCRecords document, which is returned as the only
        /// element of the array.
        /// </summary>
        private string[] ConvertToXML(ArrayList records)
        {
            string[] xml = new string[1];
            QAQCRecords qaqcRecs = BuildQAQCRecords(records, 0, records.Count);
            xml[0] = qaqcRecs.StoreToString();
            return xml;
        }

        /// <summary>
        /// Copies the records from index start up to, but not including, end, in order, starting at
        /// slot 0.
        /// </summary>
        private QAQCRecords BuildQAQCRecords(ArrayList arrRecords, int start, int end)
        {
            QAQCRecords oRecords = new QAQCRecords();
            oRecords.Items = new QAQCRecord[end - start + 1];
            int index = 0;
            for (int i = start; i < end; i++)
            {
                oRecords.Items[index++] = (QAQCRecord)arrRecords[i];
            }
            return oRecords;
        }


        /// <summary>
        /// Inserts the records one at a time inside one provider transaction and skips the types
        /// flagged busy in m_oHtBusys, so PerformQAQC fills that table before calling this. ADDRESS
        /// records go to the address checker and the rest to the base checker. All inserts commit
        /// together or roll back together.
        /// </summary>
        private Result PopulateMirTable(GISRecordCollection colRecords)
        {
            long tm = Environment.TickCount;

            Result result = Result.Success;

            QAQC_Base geo = (QAQC_Base)m_oAssembly.CreateInstance("Welririx.GIS.QAQC_Base", true);
            result += geo.Init();
            QAQC_Base addr;
            addr = (QAQC_Base)m_oAssembly.CreateInstance("Welririx.GIS.QAQC_Address", true);
            result += addr.Init();

            string sTransaction = "InsertQAQC";
            result = m_oProvider.BeginTransaction(sTransaction);

            if (result.IsSuccess)
            {
                try
                {
                    // The loop stops at the first failed insert, and the rollback below then
                    // undoes the inserts made before it.
                    for (int i = 0; i < colRecords.Count && result.IsSuccess; i++)
                    {
                        GISRecord oSyncRecord = colRecords[i];
                        bool bBusy = Convert.ToBoolean(m_oHtBusys[oSyncRecord.Comptype]);
                        if (bBusy == false)
                        {
                            if (oSyncRecord.Comptype != WelririxType.ADDRESS)
                            {
                                result += geo.PopulateMirRecord(oSyncRecord);
                            }
                            else
                            {
                                result += addr.PopulateMirRecord(oSyncRecord);
                            }
                        }
                    }

                    if (result.IsSuccess)
                    {
                        result += m_oProvider.Commit(sTransaction);
                    }
                    else
                    {
                        // Something is wrong
                        result += m_oProvider.Rollback(sTransaction);
                    }
                }
                catch (Exception ex)
                {
                    result += m_oProvider.Rollback(sTransaction);
                    result += new Result(0, ResultSeverity.ERROR, "Unable to insert QAQC mirror records.", ex);
                }
            }

            // Logs the count of all records passed in, busy ones included, and the elapsed
            // TickCount in milliseconds.
            ServerApplication.LogEntry("QAQC: Populate Mirror Table (" + colRecords.Count + " records. "
                + (Environment.TickCount - tm) + " ms)");

            return result;
        }

    }
}
