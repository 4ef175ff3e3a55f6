/*
 * Data-access errors derive from ServiceException, so handlers catching ServiceException also
 * catch these.
 */
using System;

namespace Selmenex.Commons.Dao
{
    [Serializable]
    public class DaoException : Service.ServiceException
    {
        public DaoException(string message) : base(message)
        {
        }

        public DaoException(string message, Exception cause) : base(message, cause)
        {
        }

        /// <summary>
        /// Wraps only a cause, passing a null message to the base constructor.
        /// </summary>
        public DaoException(Exception cause) : base(null, cause)
        {
        }
    }
}
