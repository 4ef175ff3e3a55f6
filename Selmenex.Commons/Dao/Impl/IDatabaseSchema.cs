/*
 * Declares schema setup through init and the removal of temporary tables or of one named table.
 */
namespace Selmenex.Commons.Dao.Impl {
  public interface IDatabaseSchema {
    void init();
    void dropTempTables();
    void dropTable(string tableName);
  }
}
