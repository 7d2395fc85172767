/*
 * Reads an OData service's metadata document and turns it into table definitions on a GenericRoot.
 * GetODataMetaData sends the request, picks the XML or JSON parser from the response's
 * Content-Type, and then builds select command lines from the result. The XML path works in two
 * passes. First, EntityType elements are parsed into a scratch collection keyed by
 * namespace-qualified name, with their fields, keys and base-type fields. Then each EntitySet is
 * written into the caller's root as its own table, carrying a copy of its entity type's field
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Xml;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Class to create PelvoTor table structures based on OData connections
    /// </summary>
    class DSCODataMetaData : BaseMetaData
    {

        #region GetODataMetaData
        /// <summary>
        /// Connect to OData target and read metadata tags
        /// </summary>
        /// <returns></returns>
        internal static GenericRoot GetODataMetaData(string authInfo, string scheme, GenericRoot root, bool allowUnsafeDownload, string tableName = "")
        {
            DSControlMetaData odata = new DSControlMetaData();

            try
            {
                // The request is built from the root's connection string and the given credentials
                // and scheme; nothing is sent until GetResponse.
                HttpWebRequest request = RENBELIXOdataLoad.ConnectOdata(root.ConnString, authInfo, scheme);

                Default.cancelToken.Token.ThrowIfCancellationRequested();

                if (allowUnsafeDownload)
                {
                    // With allowUnsafeDownload set, this callback returns true for every server
                    // certificate, so TLS validation errors do not stop the download.
                    request.ServerCertificateValidationCallback =
                        (sender, certificate, chain, sslPolicyErrors) => true;
                }
                using (HttpWebResponse metadata = (HttpWebResponse)request.GetResponse())
                {
                    Default.cancelToken.Token.ThrowIfCancellationRequested();

                    using (StreamReader sr = new StreamReader(metadata.GetResponseStream()))
                    {
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                        string objText = sr.ReadToEnd();

                        // A Content-Type containing "xml" in any case (such as application/xml)
                        // selects the EDMX parser; any other type is read as an OData v4 JSON
                        // service document.
                        if (metadata.Headers["Content-Type"].ToString().ToUpper().Contains("XML"))
                        {
                            root = GetXmlMetadata(root, odata, objText, tableName);
                        }
                        else
                        {
                            root = GetJsonMetadata(root, odata, objText);
                        }

                        root = BuildSelectCommandLine(root);
                    }
                }
            }
            catch { throw; } // DSControlMetaData logs and reports the failure

            return root;
        }

        /// <summary>
        /// Get metadata file through helper of Odata
        /// </summary>
        /// <param name="odata"></param>
        /// <param name="objText"></param>
        /// <returns></returns>
        private static GenericRoot GetJsonMetadata(GenericRoot root, DSControlMetaData odata, string objText)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            // The service document's value array lists only names, so each table is created with
            // an empty field list.
            foreach (Value v in serializer.Deserialize<ODataV4Root>(objText).value)
            {
                DsTable table = new DsTable()
                {
                    name = v.name,
                    fields = new List<DsField>(), // Fields in the table
                };

                // On cancellation, the tables added so far are kept and returned.
                try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch { return root; }

                // Dictionary.Add throws on a repeated name, and that exception reaches the caller
                // through GetODataMetaData.
                root.tables.Add(table.name, table);
            }

            return root;
        }

        private static GenericRoot GetXmlMetadata(GenericRoot root, DSControlMetaData odata, string objText, string tableName = "")
        {
            // These counters exist only for the error log: the number of tables started, and the
            // number of child nodes read in the current one.
            int countNode = 0;
            int countField = 0;
            try
            {
                // With XmlResolver set to null, external resources referenced by the document are
                // not fetched while loading.
                XmlDocument doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(objText);

                GenericRoot resultRoot = new GenericRoot();
                List<DsTable> entityTypeTableList = new List<DsTable>();

                foreach (XmlNode node in doc.GetElementsByTagName("EntityType"))
                {
                    // A non-empty tableName restricts parsing to the entity type with exactly that
                    // Name, compared case-sensitively.
                    if (tableName != "" && !node.Attributes["Name"].Value.Equals(tableName))
                        continue;

                    countNode++;
                    countField = 0;

                    // The key becomes "Namespace.Name" from the enclosing Schema, e.g.
                    // "NS.Customer"; EntitySet's EntityType attribute is matched against this form
                    // later.
                    DsTable entityTypeTable = CreateTypeObj(node.Attributes["Name"].Value, node.ParentNode.Attributes["Namespace"].Value);

                    // Cancellation here returns the scratch type collection built so far instead
                    // of the caller's root.
                    try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch { return resultRoot; }

                    // If two types share a qualified name, the first one is kept.
                    InsertTable(resultRoot, entityTypeTable);

                    if (node.Attributes["BaseType"] != null)
                    {
                        entityTypeTable.baseTypeName = node.Attributes["BaseType"].Value;
                        // Derived types are queued so their base fields can be appended once every
                        // type has been read.
                        entityTypeTableList.Add(entityTypeTable);
                    }

                    countField = GetChildNodes(odata, countField, node, entityTypeTable);

                    // PropertyRef maps order to field name, e.g. {1:"OrderID", 2:"ProductID"};
                    // matching ignores case and brackets, and each matched field gets isPk and its
                    // position.
                    foreach (var item in entityTypeTable.key.PropertyRef)
                    {
                        DsField field = entityTypeTable.fields.Find(n => n.name.DSLowerUnBracket() == item.Value.DSLowerUnBracket());

                        if (field != null)
                        {
                            field.isPk = true;
                            field.PkOrder = item.Key;
                        }
                    }
                }

                foreach (var entityTypeTable in entityTypeTableList)
                {
                    if (!string.IsNullOrEmpty(entityTypeTable.baseTypeName))
                    {
                        // BaseType must equal a stored key exactly, e.g. "NS.Person". Only the
                        // base's own and already-appended fields are copied, so the result for
                        // chained bases depends on list order.
                        DsTable baseEntityTable = resultRoot.tables.FirstOrDefault(t => t.Key == entityTypeTable.baseTypeName).Value;

                        if (baseEntityTable != null)
                            resultRoot.tables[entityTypeTable.showName].fields.AddRange(baseEntityTable.fields.ToList());
                    }
                }

                int currSchemaID = MainConnector.DataWarehouse.WritingDevicePK;

                foreach (XmlNode node in doc.GetElementsByTagName("EntitySet"))
                {
                    string currType = "";

                    if (node.Attributes["EntityType"].Value != null)
                    {
                        currType = node.Attributes["EntityType"].Value.ToString();
                        if (tableName != "" && !node.Attributes["Name"].Value.Equals(tableName))
                            continue;
                        else
                        {
                            // Each set becomes a new table named after the EntitySet, not after
                            // its type.
                            DsTable baseEntityTable = CreatTableObj(node.Attributes["Name"].Value);

                            // A set whose type has no properties is added as an empty table,
                            // without touching the counters or the cancellation check.
                            if (resultRoot.tables.ContainsKey(currType) && resultRoot.tables[currType].fields.Count == 0)
                                InsertTableSet(root, baseEntityTable);
                            else
                            {
                                countNode++;
                                countField = 0;

                                try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch { return root; }

                                // The set replaces any table of the same name that is already in
                                // the caller's root.
                                InsertTableSet(root, baseEntityTable);

                                var typeTable = resultRoot.tables.FirstOrDefault(t => t.Key == currType).Value;

                                if (typeTable != null)
                                    baseEntityTable.fields = typeTable.fields.ToList();

                                // Keys are marked using this set table's own key collection.
                                foreach (var item in baseEntityTable.key.PropertyRef)
                                {
                                    DsField field = baseEntityTable.fields.Find(n => n.name.DSLowerUnBracket() == item.Value.DSLowerUnBracket());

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
            }
            catch (Exception ex)
            {
                // For example, "3 7" means the third table failed while it was on its seventh
                // child node.
                string xxx = countNode.ToString() + " " + countField.ToString();

                Default.DSUtilLog($"[DS ERROR: ERL 618] - {ex.Message} {xxx}", Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam,
                    (int)DSLog.TypeLogRegister.DSLogE, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, false);

                // The failure is logged and shown rather than rethrown, so the caller gets back
                // root with whatever sets were inserted before the error.
                RefreshControl.SetMessageResult(string.Format("[DS ERROR: OData 0403,{0}] General failure when reading components from the data source (<Alias>):\r\n\r\n- {1}", DSToolkitBase.LineNumber(188), ex.Message), true);
            }

            return root;
        }
        #endregion

        #region Auxiliary methods
        /// <summary>
        /// Builds an entity-set table whose name and display name are the same, with no schema or
        /// base type.
        /// </summary>
        private static DsTable CreatTableObj(string name)
        {
            return new DsTable()
            {
                schema = "",
                name = name,
                showName = name,
                baseTypeName = "",
                fields = new List<DsField>()
            };
        }

        private static DsTable CreateTypeObj(string name, string nameSpace)
        {
            try
            {
                // TrimStart drops the leading dot when the namespace is empty: ("", "Customer")
                // gives "Customer".
                return new DsTable()
                {
                    schema = "",
                    name = $"{nameSpace}.{name}".TrimStart('.'),
                    showName = $"{nameSpace}.{name}".TrimStart('.'),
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
        /// First insert wins; later tables with the same display name are ignored.
        /// </summary>
        private static void InsertTable(GenericRoot root, DsTable table)
        {
            string tableName = table.showName;

            if (!root.tables.ContainsKey(tableName))
                root.tables.Add(tableName, table);
        }

        /// <summary>
        /// Last insert wins: an existing entry under the display name is removed before the add.
        /// </summary>
        private static void InsertTableSet(GenericRoot root, DsTable table)
        {
            string tableName = table.showName;

            if (root.tables.ContainsKey(tableName))
                root.tables.Remove(tableName);

            root.tables.Add(tableName, table);
        }

        /// <summary>
        /// Fills the table's fields and key from the node's children and returns the running child
        /// count. countField increments for every child node, including Key and any non-property
        /// nodes.
        /// </summary>
        private static int GetChildNodes(DSControlMetaData odata, int countField, XmlNode node, DsTable table)
        {
            try
            {
                foreach (XmlNode cnode in node.ChildNodes)
                {
                    countField++;

                    if (cnode.Name.ToLower() == "property")
                    {
                        DsField field = new DsField
                        {
                            name = Default.DSValidColumn(cnode.Attributes["Name"].Value.Trim()),
                            sourceType = cnode.Attributes["Type"].Value.ToLower().Replace("edm.", "")
                        };

                        RENBELIXOdataLoad.ParseTypeODataV4(field.sourceType.ToLower(), ref field);

                        // Duplicate detection relies on DsField's own equality.
                        if (!table.fields.Contains(field))
                            table.fields.Add(field);
                    }

                    if (cnode.Name.ToLower() == "key")
                    {
                        // Key positions start at 1 and follow document order; a repeated position
                        // in the same table would make Dictionary.Add throw.
                        int countKey = 1;
                        foreach (XmlNode ckeynode in cnode.ChildNodes)
                        {
                            table.key.PropertyRef.Add(countKey, ckeynode.Attributes["Name"].Value);
                            countKey++;
                        }
                    }
                }
            }
            catch (Exception) { }

            return countField;
        }

        #endregion
    }
}
