/*
 * Copies DataTable rows into SQL Server with SqlBulkCopy over a direct connection built from the
 * ClientRepository settings. CheckBulkInsert gates the two SaveBulkInsert overloads, which copy
 * one or several tables through explicit column mappings and report failure by returning false.
 * SaveUseBulk walks a SaveBulkModelCollection and splits each model's DataTable by row state.
 * Added rows are bulk-copied straight into the target table, while modified and deleted rows are
 * bulk-copied into a temporary table and then applied with a joined UPDATE or DELETE. Each method
 * keeps all of its tables in one connection and one transaction, committing only after the last
 * table succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using Melralia.Common.Repository;
using Melralia.Common.Forms.Global;


namespace Melralia.ERPU.China
{
    /// <summary>
    /// Has only static members. Each method opens and closes its own connection, so no state
    /// carries over from one call to the next.
    /// </summary>
    public class SaveBulk
    {
        /// <summary>
        /// 벌크 인서트로 등록처리를 바로 할수 있는지 체크
        /// </summary>
        public static Boolean CheckBulkInsert()
        {
            //DB데이터를 직접접근 할 수 있는 정보가 없거나 Client Type이 Direct가 아니면 리턴처리
            if (string.IsNullOrEmpty(ClientRepository.DBAddress) || string.IsNullOrEmpty(ClientRepository.DBPort) || string.IsNullOrEmpty(ClientRepository.DBPwd)
                || (ClientRepository.DatabaseCallType.ToUpper() != "DIRECT"))
            {
                // False when the address, port or password is empty, or when the call type is not
                // DIRECT in any letter case. Callers then skip the bulk path before any connection
                // is opened.
                return false;
            }

            // Reached only when all three settings are present and DatabaseCallType upper-cases to
            // "DIRECT", so "direct" also passes.
            return true;
        }

        /// <summary>
        /// 단일 저장처리 벌크 인서트
        /// </summary>
        /// <param name="TableName">테이블명</param>
        /// <param name="SaveDataTable">저장할 DataTable</param>
        /// <param name="DataTableColumns">DataTable의 컬럼 배열</param>
        /// <param name="DatabaseTableColumns">Database 테이블 컬럼 배열</param>
        /// <returns></returns>
        public static Boolean SaveBulkInsert(String TableName, DataTable SaveDataTable, String[] DataTableColumns, String[] DatabaseTableColumns)
        {
            // Starts true and only the catch around the copy turns it false. The method reports
            // failure through this value instead of throwing.
            Boolean Result = true;
            SqlConnection BulkDBConnection = null;
            SqlTransaction BulkDBTransaction;
            SqlBulkCopy BulkDBContext;
            int i;

            // Checked before anything is opened, so returning false here leaves no connection
            // behind.
            if (CheckBulkInsert() == false)
                return false;

            // Mappings pair the two arrays by index, so they must match in length. For example,
            // three DataTable names against two database names returns false before connecting.
            if (DataTableColumns.Length != DatabaseTableColumns.Length)
                return false;

            // Server and port come from ClientRepository, while the catalog and login are fixed in
            // the string.
            BulkDBConnection = new SqlConnection("Data Source=" + ClientRepository.DBAddress + "," + ClientRepository.DBPort + ";Initial Catalog=NEOE;Persist Security Info=True;"
            + "User ID=NEOE;Password=" + ClientRepository.DBPwd + ";");

            // The connection must be open before BeginTransaction can be called on it.
            BulkDBConnection.Open();
            //벌크인서트작업을 Transaction영역으로 처리하기위한 값
            BulkDBTransaction = BulkDBConnection.BeginTransaction();

            // FireTriggers makes the destination table's insert triggers run, which a bulk copy
            // otherwise skips. Passing the transaction enlists the copy, so the later Commit or
            // Rollback covers its rows.
            BulkDBContext = new SqlBulkCopy(BulkDBConnection, SqlBulkCopyOptions.FireTriggers, BulkDBTransaction);
            // Callers pass a bare table name, and the schema prefix is added here.
            BulkDBContext.DestinationTableName = "NEOE." + TableName;
            // A timeout of 0 lets the copy run without a time limit, however large the table is.
            BulkDBContext.BulkCopyTimeout = 0;
            // Rows are sent in batches of 50000, so 120000 rows go as three batches. All of them
            // still sit in the one transaction.
            BulkDBContext.BatchSize = 50000;

            for (i = 0; i < DataTableColumns.Length; i++)
            {
                // Index i of one array maps onto index i of the other. For example, {"A","B"} with
                // {"X","Y"} maps A to X and B to Y. DataTable columns not listed are not copied.
                BulkDBContext.ColumnMappings.Add(DataTableColumns[i], DatabaseTableColumns[i]);
            }

            try
            {
                BulkDBContext.WriteToServer(SaveDataTable);
                // Commit is inside the try block, so a failed commit also takes the rollback path.
                BulkDBTransaction.Commit();
            }
            catch
            {
                // Any exception from the copy or the commit ends here. The rows are rolled back,
                // and the method returns false instead of throwing.
                BulkDBTransaction.Rollback();
                Result = false;
            }

            // These lines run on both the success and the failure path, once the try/catch has
            // finished.
            BulkDBContext.Close();
            BulkDBConnection.Close();
            BulkDBConnection.Dispose();

            return Result;
        }

        /// <summary>
        /// 여러 테이블에 대하여 저장처리 벌크 인서트
        /// </summary>
        /// <param name="TableNames">테이블명 배열</param>
        /// <param name="SaveDataTables">저장할 DataTable 배열</param>
        /// <param name="ObjectDataTableColumns">DataTable의 컬럼명 배열의 배열</param>
        /// <param name="ObjectDatabaseTableColumns">Database테이블의 컬럼명 배열의 배열</param>
        /// <returns></returns>
        public static Boolean SaveBulkInsert(String[] TableNames, DataTable[] SaveDataTables, Object[] ObjectDataTableColumns, Object[] ObjectDatabaseTableColumns)
        {
            SqlConnection BulkDBConnection;
            SqlTransaction BulkDBTransaction;
            SqlBulkCopy BulkDBContext;
            int i;
            String[] DataTableColumns;
            String[] DatabaseTableColumns;
            int j;

            // Same gate as the single-table overload; a false result means nothing is opened.
            if (CheckBulkInsert() == false)
                return false;

            // Only the table names and the DataTables are compared. Both column-array arrays are
            // indexed by i, so each must hold at least TableNames.Length entries.
            if (TableNames.Length != SaveDataTables.Length)
                return false;

            BulkDBConnection = new SqlConnection("Data Source=" + ClientRepository.DBAddress + "," + ClientRepository.DBPort + ";Initial Catalog=NEOE;Persist Security Info=True;"
                + "User ID=NEOE;Password=" + ClientRepository.DBPwd + ";");

            BulkDBConnection.Open();
            //벌크인서트작업을 Transaction영역으로 처리하기위한 값
            BulkDBTransaction = BulkDBConnection.BeginTransaction();

            for (i = 0; i < TableNames.Length; i++)
            {
                // Each table gets its own SqlBulkCopy, but all of them share this connection and
                // transaction.
                BulkDBContext = new SqlBulkCopy(BulkDBConnection, SqlBulkCopyOptions.FireTriggers, BulkDBTransaction);
                BulkDBContext.DestinationTableName = "NEOE." + TableNames[i];
                // Each element must actually be a String[]. Any other type makes this cast throw,
                // outside the try block.
                DataTableColumns = (String[])ObjectDataTableColumns[i];
                DatabaseTableColumns = (String[])ObjectDatabaseTableColumns[i];
                BulkDBContext.BulkCopyTimeout = 0;
                BulkDBContext.BatchSize = 50000;

                // The loop runs over the DataTable column array, so the database array for the
                // same table needs at least as many names. This overload has no length check.
                for (j = 0; j < DataTableColumns.Length; j++)
                {
                    BulkDBContext.ColumnMappings.Add(DataTableColumns[j], DatabaseTableColumns[j]);
                }

                try
                {
                    BulkDBContext.WriteToServer(SaveDataTables[i]);
                }
                catch
                {
                    // The rollback also undoes tables already copied. With three tables where the
                    // second fails, the first table's rows are discarded and false is returned.
                    BulkDBTransaction.Rollback();
                    BulkDBContext.Close();
                    BulkDBConnection.Close();
                    BulkDBConnection.Dispose();

                    return false;
                }

                // Closed before the next iteration creates a new copier for the next table.
                BulkDBContext.Close();
            }

            // Reached only when every table was written, so all tables commit together.
            BulkDBTransaction.Commit();
            BulkDBConnection.Close();
            BulkDBConnection.Dispose();

            return true;
        }

        /// <summary>
        /// 메서드 인자정보 방식으로 벌크인서트, 벌크업데이트 실행처리
        /// </summary>
        /// <param name="saveBulkModelCollection"></param>
        /// <returns></returns>
        public static Boolean SaveUseBulk(SaveBulkModelCollection saveBulkModelCollection)
        {
            // This method does not call CheckBulkInsert and builds the connection from the
            // ClientRepository values as they are.
            String connectionString = "Data Source=" + ClientRepository.DBAddress + "," + ClientRepository.DBPort + ";Initial Catalog=NEOE;Persist Security Info=True;"
                + "User ID=NEOE;Password=" + ClientRepository.DBPwd + ";";
            using (SqlConnection sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                // The using blocks dispose the transaction and connection. An exception thrown
                // outside the inner try blocks therefore also ends with the uncommitted work
                // discarded.
                using (SqlTransaction sqlTransaction = sqlConnection.BeginTransaction())
                {
                    // Models run in collection order. Within each model, inserts run first, then
                    // updates, then deletes, all in the same transaction.
                    for (Int32 i = 0; i < saveBulkModelCollection.Count; i++)
                    {
                        SaveBulkModel saveBulkModel;
                        saveBulkModel = saveBulkModelCollection[i];

                        // A null or empty DataTable is skipped, so its model needs no column
                        // arrays.
                        if (saveBulkModel.SaveDataTable == null || saveBulkModel.SaveDataTable.Rows.Count == 0)
                        {
                            continue;
                        }

                        // The filter is set on the source table's own DefaultView, so it is still
                        // set to Deleted after these lines. Each ToTable produces a separate table
                        // holding only the rows visible under the current filter.
                        DataView dataView = saveBulkModel.SaveDataTable.DefaultView;
                        dataView.RowStateFilter = DataViewRowState.Added;
                        DataTable bulkInsertDataTable = dataView.ToTable();
                        // ModifiedCurrent exposes the current values of changed rows, which become
                        // the new values written by the UPDATE.
                        dataView.RowStateFilter = DataViewRowState.ModifiedCurrent;
                        DataTable bulkUpdateDataTable = dataView.ToTable();
                        // Deleted rows expose only their original values, and those supply the key
                        // values used by the DELETE join.
                        dataView.RowStateFilter = DataViewRowState.Deleted;
                        DataTable bulkDeleteDataTable = dataView.ToTable();

                        // Built once per model, and its default carries the logged-in company
                        // code. When a column with a DefaultValue is added to a table that already
                        // has rows, those rows take that value.
                        DataColumn dcCompanyValue = new DataColumn("CD_COMPANY", typeof(String));
                        dcCompanyValue.DefaultValue = MainFrame.LoginInfo.CompanyCode;

                        if (bulkInsertDataTable.Rows.Count != 0)
                        {
                            using (SqlBulkCopy sqlBulkCopyInsert = new SqlBulkCopy(sqlConnection, SqlBulkCopyOptions.FireTriggers, sqlTransaction))
                            {
                                sqlBulkCopyInsert.DestinationTableName = "NEOE." + saveBulkModel.TableName;
                                sqlBulkCopyInsert.BulkCopyTimeout = 0;
                                sqlBulkCopyInsert.BatchSize = 50000;

                                // 컬럼 정합성 맞추기 : 값이 있다면 기존 컬럼 제거추가.
                                if (Array.IndexOf(saveBulkModel.InsertTableColumns, "CD_COMPANY") >= 0)
                                {
                                    // The caller's column is removed first so that the added
                                    // column's default fills every row. A row holding some other
                                    // company code is written with the login company instead.
                                    if (bulkInsertDataTable.Columns.Contains("CD_COMPANY")) bulkInsertDataTable.Columns.Remove("CD_COMPANY");
                                    // A DataColumn can belong to only one table. This one goes to
                                    // the insert table, so the update path builds its own column
                                    // and copies the value instead.
                                    bulkInsertDataTable.Columns.Add(dcCompanyValue);
                                }
                                if (Array.IndexOf(saveBulkModel.InsertTableColumns, "ID_INSERT") >= 0)
                                {
                                    DataColumn dcIdInsertValue = new DataColumn("ID_INSERT", typeof(String));
                                    // Only added when ID_INSERT is in InsertTableColumns, and
                                    // every inserted row gets the logged-in user ID.
                                    dcIdInsertValue.DefaultValue = MainFrame.LoginInfo.UserID;
                                    if (bulkInsertDataTable.Columns.Contains("ID_INSERT")) bulkInsertDataTable.Columns.Remove("ID_INSERT");
                                    bulkInsertDataTable.Columns.Add(dcIdInsertValue);
                                }
                                if (Array.IndexOf(saveBulkModel.InsertTableColumns, "DTS_INSERT") >= 0)
                                {
                                    DataColumn dcDtsInsertValue = new DataColumn("DTS_INSERT", typeof(String));
                                    // The timestamp is stored as a 14-digit yyyyMMddHHmmss string,
                                    // so 9:05:07 ends in "090507". It is taken once, so every row
                                    // in this table shares it.
                                    dcDtsInsertValue.DefaultValue = String.Format("{0:yyyyMMddHHmmss}", DateTime.Now);
                                    if (bulkInsertDataTable.Columns.Contains("DTS_INSERT")) bulkInsertDataTable.Columns.Remove("DTS_INSERT");
                                    bulkInsertDataTable.Columns.Add(dcDtsInsertValue);
                                }

                                for (Int32 j = 0; j < saveBulkModel.InsertTableColumns.Length; j++)
                                {
                                    // Source and destination names are the same, so every listed
                                    // name must exist both in the DataTable and in the target
                                    // table. Columns left out of the list are not sent.
                                    sqlBulkCopyInsert.ColumnMappings.Add(saveBulkModel.InsertTableColumns[j], saveBulkModel.InsertTableColumns[j]);
                                }

                                try
                                {
                                    sqlBulkCopyInsert.WriteToServer(bulkInsertDataTable);
                                }
                                catch (Exception ex)
                                {
                                    // The transaction is rolled back before the exception is
                                    // rethrown, and the caller receives the exception instead of a
                                    // false result.
                                    sqlTransaction.Rollback();
                                    throw ex;
                                }
                                sqlBulkCopyInsert.Close();
                            }
                        }

                        // Updates run as three commands: create an empty temp table, bulk-copy the
                        // changed rows into it, then UPDATE the target joined on the key columns.
                        if (bulkUpdateDataTable.Rows.Count != 0)
                        {
                            if (Array.IndexOf(saveBulkModel.UpdateTableColumns, "CD_COMPANY") >= 0)
                            {
                                DataColumn dcUpdateCompanyValue = new DataColumn("CD_COMPANY", typeof(String));
                                // Only the value is reused, because dcCompanyValue may already
                                // belong to the insert table.
                                dcUpdateCompanyValue.DefaultValue = dcCompanyValue.DefaultValue;
                                if (bulkUpdateDataTable.Columns.Contains("CD_COMPANY")) bulkUpdateDataTable.Columns.Remove("CD_COMPANY");
                                bulkUpdateDataTable.Columns.Add(dcUpdateCompanyValue);
                            }
                            if (Array.IndexOf(saveBulkModel.UpdateTableColumns, "ID_UPDATE") >= 0)
                            {
                                DataColumn dcIdUpdateValue = new DataColumn("ID_UPDATE", typeof(String));
                                // ID_UPDATE and DTS_UPDATE are refreshed for every modified row in
                                // the same way as the insert audit columns.
                                dcIdUpdateValue.DefaultValue = MainFrame.LoginInfo.UserID;
                                if (bulkUpdateDataTable.Columns.Contains("ID_UPDATE")) bulkUpdateDataTable.Columns.Remove("ID_UPDATE");
                                bulkUpdateDataTable.Columns.Add(dcIdUpdateValue);
                            }
                            if (Array.IndexOf(saveBulkModel.UpdateTableColumns, "DTS_UPDATE") >= 0)
                            {
                                DataColumn dcDtsUpdateValue = new DataColumn("DTS_UPDATE", typeof(String));
                                dcDtsUpdateValue.DefaultValue = String.Format("{0:yyyyMMddHHmmss}", DateTime.Now);
                                if (bulkUpdateDataTable.Columns.Contains("DTS_UPDATE")) bulkUpdateDataTable.Columns.Remove("DTS_UPDATE");
                                bulkUpdateDataTable.Columns.Add(dcDtsUpdateValue);
                            }

                            String bulkUpdateTableCreateStatement = String.Empty;
                            String bulkUpdateSetStatement = String.Empty;
                            String bulkUpdateWhereStatement = String.Empty;
                            // Builds three strings from the column list. For example, columns
                            // {CD_COMPANY, CD_ITEM, QT} with key columns {CD_COMPANY, CD_ITEM}
                            // give the column list "[CD_COMPANY],[CD_ITEM],[QT]". They also give
                            // the join "T1.[CD_COMPANY]=T2.[CD_COMPANY] AND
                            // T1.[CD_ITEM]=T2.[CD_ITEM]" and the SET clause "T1.[QT]=T2.[QT]".
                            for (Int32 j = 0; j < saveBulkModel.UpdateTableColumns.Length; j++)
                            {
                                String updateTableColumnName = saveBulkModel.UpdateTableColumns[j];
                                bulkUpdateTableCreateStatement += $"[{updateTableColumnName}]";
                                if (j != saveBulkModel.UpdateTableColumns.Length - 1) bulkUpdateTableCreateStatement += ",";

                                // Key columns still go into the temp table's column list, but the
                                // continue keeps them out of the SET clause. At least one non-key
                                // column is needed for the SET clause to have any content.
                                if (Array.IndexOf(saveBulkModel.UpdateTablePKColumns, updateTableColumnName) >= 0)
                                {
                                    // PK컬럼이면 Where절에 넣어주기
                                    if (bulkUpdateWhereStatement.Length == 0)
                                    {
                                        bulkUpdateWhereStatement = $@"{bulkUpdateWhereStatement}T1.[{updateTableColumnName}]=T2.[{updateTableColumnName}]";
                                    }
                                    else
                                    {
                                        bulkUpdateWhereStatement = $@"{bulkUpdateWhereStatement} AND T1.[{updateTableColumnName}]=T2.[{updateTableColumnName}]";
                                    }
                                    continue;
                                }

                                // The comma is added only after the first entry, so the clause has
                                // no leading comma.
                                if (bulkUpdateSetStatement.Length > 0) bulkUpdateSetStatement += ",";
                                bulkUpdateSetStatement = $@"{bulkUpdateSetStatement}T1.[{updateTableColumnName}]=T2.[{updateTableColumnName}]";
                            }

                            using (SqlCommand createCommand = new SqlCommand(String.Empty, sqlConnection, sqlTransaction))
                            {
                                try
                                {
                                    // SELECT INTO with WHERE 1 = 0 creates an empty temp table
                                    // whose column types match the target, without copying any
                                    // rows. The temp table lives in this connection's session.
                                    createCommand.CommandText = $@"SELECT {bulkUpdateTableCreateStatement} INTO #bulkUpdateTable FROM {saveBulkModel.TableName} WHERE 1 = 0";
                                    createCommand.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    sqlTransaction.Rollback();
                                    throw ex;
                                }
                            }


                            // Default options are used here, so no triggers fire while loading the
                            // temp table. Triggers on the real table react only to the UPDATE
                            // itself.
                            using (SqlBulkCopy sqlBulkCopyUpdate = new SqlBulkCopy(sqlConnection, SqlBulkCopyOptions.Default, sqlTransaction))
                            {
                                sqlBulkCopyUpdate.DestinationTableName = "#bulkUpdateTable";
                                sqlBulkCopyUpdate.BulkCopyTimeout = 0;
                                sqlBulkCopyUpdate.BatchSize = 50000;

                                for (Int32 j = 0; j < saveBulkModel.UpdateTableColumns.Length; j++)
                                {
                                    sqlBulkCopyUpdate.ColumnMappings.Add($"[{saveBulkModel.UpdateTableColumns[j]}]", $"[{saveBulkModel.UpdateTableColumns[j]}]");
                                }
                                try
                                {
                                    sqlBulkCopyUpdate.WriteToServer(bulkUpdateDataTable);
                                }
                                catch (Exception ex)
                                {
                                    sqlTransaction.Rollback();
                                    throw ex;
                                }
                                sqlBulkCopyUpdate.Close();
                            }

                            using (SqlCommand updateCommand = new SqlCommand(String.Empty, sqlConnection, sqlTransaction))
                            {
                                try
                                {
                                    // Only rows whose key columns match a temp-table row are
                                    // changed. The DROP in the same batch frees the
                                    // #bulkUpdateTable name for the next model or for the delete
                                    // step.
                                    updateCommand.CommandText = $"UPDATE T1 SET {bulkUpdateSetStatement} FROM {saveBulkModel.TableName} T1 INNER JOIN #bulkUpdateTable T2 ON {bulkUpdateWhereStatement}; DROP TABLE #bulkUpdateTable;";
                                    updateCommand.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    sqlTransaction.Rollback();
                                    throw ex;
                                }
                            }
                        }

                        // Deletes use the same temp-table pattern, but the temp table holds only
                        // the key columns listed in DeleteTablePKColumns.
                        if (bulkDeleteDataTable.Rows.Count != 0)
                        {
                            String bulkUpdateTableCreateStatement = String.Empty;
                            String bulkUpdateWhereStatement = String.Empty;
                            for (Int32 j = 0; j < saveBulkModel.DeleteTablePKColumns.Length; j++)
                            {
                                String updateTablePKColumnName = saveBulkModel.DeleteTablePKColumns[j];

                                if (bulkUpdateWhereStatement.Length == 0)
                                {
                                    // Key names here are not bracketed, unlike the update path.
                                    // Keys {CD_COMPANY, CD_ITEM} give "T1.CD_COMPANY=T2.CD_COMPANY
                                    // AND T1.CD_ITEM=T2.CD_ITEM".
                                    bulkUpdateWhereStatement = $@"{bulkUpdateWhereStatement}T1.{updateTablePKColumnName}=T2.{updateTablePKColumnName}";
                                }
                                else
                                {
                                    bulkUpdateWhereStatement = $@"{bulkUpdateWhereStatement} AND T1.{updateTablePKColumnName}=T2.{updateTablePKColumnName}";
                                }

                                bulkUpdateTableCreateStatement += $"{updateTablePKColumnName}";
                                if (j != saveBulkModel.DeleteTablePKColumns.Length - 1) bulkUpdateTableCreateStatement += ",";
                            }

                            using (SqlCommand createCommand = new SqlCommand(String.Empty, sqlConnection, sqlTransaction))
                            {
                                try
                                {
                                    // Creates an empty temp table with just the key columns, typed
                                    // like the target table.
                                    createCommand.CommandText = $@"SELECT {bulkUpdateTableCreateStatement} INTO #bulkUpdateTable FROM {saveBulkModel.TableName} WHERE 1 = 0";
                                    createCommand.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    sqlTransaction.Rollback();
                                    throw ex;
                                }
                            }

                            using (SqlBulkCopy sqlBulkCopyUpdate = new SqlBulkCopy(sqlConnection, SqlBulkCopyOptions.Default, sqlTransaction))
                            {
                                sqlBulkCopyUpdate.DestinationTableName = "#bulkUpdateTable";
                                sqlBulkCopyUpdate.BulkCopyTimeout = 0;
                                sqlBulkCopyUpdate.BatchSize = 50000;

                                // ConMappings 이건 Mapping처리라서 원본-임시 테이블 둘다 필요함.
                                for (Int32 j = 0; j < saveBulkModel.DeleteTablePKColumns.Length; j++)
                                {
                                    sqlBulkCopyUpdate.ColumnMappings.Add(saveBulkModel.DeleteTablePKColumns[j], saveBulkModel.DeleteTablePKColumns[j]);
                                }

                                try
                                {
                                    // Copies the key values of the deleted rows, which the Deleted
                                    // filter took from their original versions.
                                    sqlBulkCopyUpdate.WriteToServer(bulkDeleteDataTable);
                                }
                                catch (Exception ex)
                                {
                                    sqlTransaction.Rollback();
                                    throw ex;
                                }
                                sqlBulkCopyUpdate.Close();
                            }

                            using (SqlCommand updateCommand = new SqlCommand(String.Empty, sqlConnection, sqlTransaction))
                            {
                                try
                                {
                                    // Removes every target row whose key matches a copied key,
                                    // then drops the temp table, just as the update step does.
                                    updateCommand.CommandText = $"DELETE T1 FROM {saveBulkModel.TableName} T1 INNER JOIN #bulkUpdateTable T2 ON {bulkUpdateWhereStatement}; DROP TABLE #bulkUpdateTable;";
                                    updateCommand.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    sqlTransaction.Rollback();
                                    throw ex;
                                }
                            }
                        }
                    }

                    // Reached only after every model's inserts, updates and deletes have
                    // succeeded, so all of them commit at once.
                    sqlTransaction.Commit();
                }
                sqlConnection.Close();
            }
            // Failures never reach this line, because they surface as exceptions. A true result
            // therefore always means the commit completed.
            return true;
        }
    }
}
