/*
 * Loads table metadata from an OData service into a GenericRoot. GetODataMetaData fetches the
 * metadata document over HTTP and passes the text to GetXmlMetadata when the Content-Type mentions
 * XML, or to GetJsonMetadata otherwise, and then builds select statements. The XML path first
 * gathers every EntityType, qualified by its schema Namespace, into a scratch root with its
 * properties, key order and inherited base fields. It then adds one table per EntitySet to the
 * caller's root, carrying the fields of its entity type. The JSON path records only names, and the
 * shared cancellation token is checked between steps throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Xml;
using System.Web.Script.Serialization;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using ds.tools.lib;

namespace EvveRo.RENBELIX
{
    class DSCODataMetaData : BaseMetaData
    {
        /// <summary>
        /// Returns root filled from the service, and tableName narrows only the XML path to one
        /// entity set. Cancellation ends the call quietly, while any other failure is logged and
        /// shown and root is returned as it stands.
        /// </summary>
        internal static GenericRoot GetODataMetaData(string authHeader, GenericRoot root, bool allowUnsafeDownload, string tableName = "")
        {
            DSControlMetaData odata = new DSControlMetaData();

            try
            {
                HttpWebRequest httpWebRequest = DSCOdataLoad.ConnectOdata(root.ConnString, authHeader);
                Default.cancelToken.Token.ThrowIfCancellationRequested();
                if (allowUnsafeDownload)
                {
                    httpWebRequest.ServerCertificateValidationCallback =
                        delegate (object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                               System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
                    { return true; };
                }

                using (HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                    using (var stream = new StreamReader((httpResponse).GetResponseStream()))
                    {
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                        string strMetaData = stream.ReadToEnd();

                        // The check ignores case, so "application/xml" and "application/atom+xml"
                        // both take the XML path, while JSON responses take the path that ignores
                        // tableName.
                        if (httpResponse.Headers["Content-Type"].ToString().ToUpper().Contains("XML"))
                        {
                            root = GetXmlMetadata(root, odata, strMetaData, tableName);
                        }
                        else
                        {
                            root = GetJsonMetadata(root, odata, strMetaData);
                        }

                        root = BuildSelectCommandLine(root, "");
                    }
                }
            }
            catch (Exception er)
            {
                if (!(er is OperationCanceledException))
                {
                    Default.DSUtilLog("[DS ERROR] - " + er.Message, Default.GetExceptionInformation(er), DSConstantArea.ETLExecutableName);
                    RefreshControl.SetMessageResult(string.Format("General failure when reading metadata from the data source (<Alias>):\r\n\r\n- {0}", er.Message), true, Default.GetExceptionInformation(er));
                }
            }

            return root;
        }

        /// <summary>
        /// Adds one fieldless table per entry of the value array, keyed by the entry's name.
        /// Dictionary.Add throws on a name already in root, which ends the load in the caller's
        /// catch. Cancellation returns root with the entries added so far.
        /// </summary>
        private static GenericRoot GetJsonMetadata(GenericRoot root, DSControlMetaData odata, string objText)
        {
            JavaScriptSerializer ser = new JavaScriptSerializer();
            ODataV4Root rootJason = ser.Deserialize<ODataV4Root>(objText);
            foreach (Value item in rootJason.value)
            {
                DsTable table = new DsTable { name = item.name, fields = new List<DsField>() };

                try
                {
                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                }
                catch (Exception)
                {
                    return root;
                }

                root.tables.Add(table.name, table);
            }

            return root;
        }

        /// <summary>
        /// countTable and countField only feed the error log, showing how far parsing got.
        /// </summary>
        private static GenericRoot GetXmlMetadata(GenericRoot root, DSControlMetaData odata, string objText, string tableName = "")
        {
            int countTable = 0;
            int countField = 0;

            try
            {
                // With XmlResolver null the parser resolves no external resources referenced by
                // the document.
                XmlDocument xmlDoc = new XmlDocument { XmlResolver = null };
                xmlDoc.LoadXml(objText);

                // Entity types collect in this scratch root keyed by qualified name, and only
                // entity sets are copied into the caller's root.
                GenericRoot _root = new GenericRoot();
                List<DsTable> entityTypeTableList = new List<DsTable>();
                string tableTypeName = tableName;
                // With a filter, the entity set of that name supplies its EntityType value as
                // tableTypeName, and if several sets share the name the last one wins.
                if (tableName != "")
                {
                    foreach (XmlNode setNode in xmlDoc.GetElementsByTagName("EntitySet"))
                    {
                        if (setNode.Attributes["Name"] != null && setNode.Attributes["EntityType"] != null && setNode.Attributes["Name"].Value.Equals(tableName))
                        {
                            tableTypeName = setNode.Attributes["EntityType"].Value;
                        }
                    }
                }

                foreach (XmlNode node in xmlDoc.GetElementsByTagName("EntityType"))
                {
                    // A type is kept when no filter is given, when its Name equals the filter, or
                    // when its qualified name equals tableTypeName; e.g. set "Orders" with
                    // EntityType "NS.Order" keeps type "Order" in namespace "NS".
                    if (tableName != "" && !node.Attributes["Name"].Value.Equals(tableName)
                        && !(node.ParentNode.Attributes["Namespace"].Value + "." + node.Attributes["Name"].Value).TrimStart('.').Equals(tableTypeName))
                    {
                        continue;
                    }

                    countTable += 1;
                    countField = 0;
                    DsTable table = CreateTypeObj(node.Attributes["Name"].Value, node.ParentNode.Attributes["Namespace"].Value);

                    try
                    {
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                    }
                    catch (Exception)
                    {
                        return _root;
                    }

                    // InsertTable keeps the first type under a qualified name, and later
                    // duplicates are still parsed but not stored.
                    InsertTable(_root, table);

                    if (node.Attributes["BaseType"] != null)
                    {
                        table.baseTypeName = node.Attributes["BaseType"].Value;
                        entityTypeTableList.Add(table);
                    }

                    countField = GetChildNodes(odata, countField, node, table);

                    // Key properties, numbered from 1 in Key order, mark the fields that match
                    // them lowercased and unbracketed, and names with no matching field are
                    // ignored.
                    foreach (KeyValuePair<int, string> item in table.key.PropertyRef)
                    {
                        DsField field = table.fields.Find(n => DSToolkitBase.DSLowerUnBracket(n.name) == DSToolkitBase.DSLowerUnBracket(item.Value));
                        if (field != null)
                        {
                            field.isPk = true;
                            field.PkOrder = item.Key;
                        }
                    }
                }

                // Each derived type gets a new list of its base type's fields appended after its
                // own. The lookup matches only when BaseType is written as the qualified name, and
                // base fields are taken as they stand at that moment, so deeper inheritance
                // depends on document order.
                foreach (var entityTypeTable in entityTypeTableList)
                {
                    if (!string.IsNullOrEmpty(entityTypeTable.baseTypeName))
                    {
                        DsTable baseTable = _root.tables.FirstOrDefault(t => t.Key == entityTypeTable.baseTypeName).Value;
                        if (baseTable != null)
                        {
                            _root.tables[entityTypeTable.showName].fields.AddRange(baseTable.fields.ToList());
                        }
                    }
                }

                string writingMode = MainConnector.DataWarehouse.WritingDevicePK.ToString();
                foreach (XmlNode node in xmlDoc.GetElementsByTagName("EntitySet"))
                {
                    string currType = "";
                    if (node.Attributes["EntityType"].Value != null)
                    {
                        currType = node.Attributes["EntityType"].Value.ToString();
                        if (tableName != "" && !node.Attributes["Name"].Value.Equals(tableName))
                        {
                            continue;
                        }

                        // Each entity set becomes a table named by the set's Name, replacing any
                        // table of that name already in the caller's root.
                        DsTable table = CreatTableObj(node.Attributes["Name"].Value);

                        // A known entity type with no fields gives the set an empty table without
                        // counting or checking cancellation.
                        if (_root.tables.ContainsKey(currType) && _root.tables[currType].fields.Count == 0)
                        {
                            InsertTableSet(root, table);
                        }
                        else
                        {
                            countTable += 1;
                            countField = 0;

                            try
                            {
                                Default.cancelToken.Token.ThrowIfCancellationRequested();
                            }
                            catch (Exception)
                            {
                                return root;
                            }

                            InsertTableSet(root, table);
                            DsTable tbl = _root.tables.FirstOrDefault(t => t.Key == currType).Value;
                            // DsTable is compared with null, so it is a reference type, and
                            // assigning fields after insertion still changes the stored table. A
                            // set whose type was filtered out or not found stays without fields.
                            if (tbl != null)
                            {
                                table.fields = tbl.fields.ToList();
                            }

                            foreach (KeyValuePair<int, string> item in table.key.PropertyRef)
                            {
                                DsField field = table.fields.Find(n => DSToolkitBase.DSLowerUnBracket(n.name) == DSToolkitBase.DSLowerUnBracket(item.Value));
                                if (field != null)
                                {
                                    field.isPk = true;
                                    field.PkOrder = item.Key;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                string valField = countTable.ToString() + " " + countField.ToString();
                Default.DSUtilLog("[DS ERROR: ERL 618] - " + er.Message + " " + valField, Default.GetExceptionInformation(er), DSConstantArea.ETLExecutableName);
                RefreshControl.SetMessageResult(string.Format("[DS ERROR: OData 0403,{0}] General failure when reading components from the data source (<Alias>):\r\n\r\n- {1}", DSToolkitBase.LineNumber(188), er.Message), true, Default.GetExceptionInformation(er));
            }

            return root;
        }

        /// <summary>
        /// Builds an entity-set table whose name and display name are the set's name, with an empty
        /// schema.
        /// </summary>
        private static DsTable CreatTableObj(string name)
        {
            return new DsTable { schema = "", name = name, showName = name, baseTypeName = "", fields = new List<DsField>() };
        }

        /// <summary>
        /// Builds an entity-type table named "Namespace.Name" with the leading dot trimmed, so ""
        /// and "Order" give "Order".
        /// </summary>
        private static DsTable CreateTypeObj(string name, string nameSpace)
        {
            try
            {
                return new DsTable
                {
                    schema = "",
                    name = (nameSpace + "." + name).TrimStart('.'),
                    showName = (nameSpace + "." + name).TrimStart('.'),
                    baseTypeName = "",
                    fields = new List<DsField>()
                };
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Stores the table under its display name only if that name is new, so the first entry
        /// wins.
        /// </summary>
        private static void InsertTable(GenericRoot root, DsTable table)
        {
            string valTable = table.showName;
            if (!root.tables.ContainsKey(valTable))
            {
                root.tables.Add(valTable, table);
            }
        }

        /// <summary>
        /// Removes any earlier entry under the display name before adding, so the last entry wins.
        /// </summary>
        private static void InsertTableSet(GenericRoot root, DsTable table)
        {
            string valTable = table.showName;
            if (root.tables.ContainsKey(valTable))
            {
                root.tables.Remove(valTable);
            }

            root.tables.Add(valTable, table);
        }

        /// <summary>
        /// Reads one EntityType's children into table and returns countField advanced by one per
        /// child node of any kind. Any exception stops the walk silently, keeping the fields and
        /// keys read before it and returning the count reached.
        /// </summary>
        private static int GetChildNodes(DSControlMetaData odata, int countField, XmlNode node, DsTable table)
        {
            try
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    countField += 1;
                    if (child.Name.ToLower() == "property")
                    {
                        // The Type attribute is lowercased and stripped of "edm.", so
                        // "Edm.Decimal" gives "decimal" and "Collection(Edm.String)" gives
                        // "collection(string)". ParseTypeODataV4 then fills the rest of the field
                        // through its ref parameter.
                        DsField field = new DsField { name = Default.DSValidColumn(child.Attributes["Name"].Value.Trim()), sourceType = child.Attributes["Type"].Value.ToLower().Replace("edm.", "") };

                        DatabaseObjects.DSCOdataLoad.ParseTypeODataV4(field.sourceType.ToLower(), ref field);

                        // A field is added unless the list already holds one equal to it under
                        // DsField's equality.
                        if (!table.fields.Contains(field))
                        {
                            table.fields.Add(field);
                        }
                    }

                    if (child.Name.ToLower() == "key")
                    {
                        // PropertyRef children are numbered 1, 2, 3 in document order, and this
                        // number becomes PkOrder.
                        int pkOrder = 1;
                        foreach (XmlNode PropertyRef in child.ChildNodes)
                        {
                            table.key.PropertyRef.Add(pkOrder, PropertyRef.Attributes["Name"].Value);
                            pkOrder += 1;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return countField;
        }
    }
}
