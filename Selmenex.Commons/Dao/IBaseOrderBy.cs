/*
 * Exposes sort criteria through a get-only property whose List can still be changed by whoever
 * holds it.
 */
using System.Collections.Generic;

namespace Selmenex.Commons.Dao {
  public interface IBaseOrderBy {
    List<OrderCriteria> Criteria { get; }
  }
}
