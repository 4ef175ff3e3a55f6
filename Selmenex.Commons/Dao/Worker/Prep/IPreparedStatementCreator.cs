/*
 * Produces PreparedStatement objects on a connection the caller supplies, one method each for
 * create, update and delete.
 */
namespace Selmenex.Commons.Dao.Worker.Prep {
  public interface IPreparedStatementCreator {

    PreparedStatement create(IDatabaseConnection con);


    PreparedStatement update(IDatabaseConnection con);


    PreparedStatement delete(IDatabaseConnection con);
  }
}
