using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections;
using System.Data;
using System.Data.Common;


namespace MidaLia.dao
{

    /// <summary>
    /// OracleHelperParameterCache provides functions to leverage a
    /// static cache of procedure parameters, and the
    /// ability to discover parameters for stored procedures at run-time.
    /// </summary>
    public sealed class OracleHelperParameterCache
    {
        #region private methods, variables, and constructors
        //Since this class provides only static methods, make the default constructor private to prevent 
        //instances from being created with "new OracleHelperParameterCache()".
        private OracleHelperParameterCache() { }

        /// <summary>
        /// One process-wide table shared by all callers. Entries are never removed, so each
        /// distinct connection string and command pair stays cached for the life of the process.
        /// The synchronized wrapper serializes single reads and writes, but a lookup followed by a
        /// store is not one atomic step.
        /// </summary>
        private static Hashtable paramCache = Hashtable.Synchronized(new Hashtable());

        /// <summary>
        /// resolve at run time the appropriate set of OracleParameters for a stored procedure
        /// </summary>
        /// <param name="connectionString">a valid connection string for an OracleConnection</param>
        /// <param name="spName">the name of the stored procedure</param>
        /// <param name="includeReturnValueParameter">whether or not to include their return value parameter</param>
        private static OracleParameter[] DiscoverSpParameterSet(String connectionString, String spName, Boolean includeReturnValueParameter)
        {
            using (OracleConnection connection = new OracleConnection(connectionString))
            using (OracleCommand cmd = new OracleCommand(spName, connection))
            {

                connection.Open();
                cmd.CommandType = CommandType.StoredProcedure;

                // The connection must already be open and the command type set to StoredProcedure
                // before parameters are derived from the database.
                OracleCommandBuilder.DeriveParameters(cmd);

                if (!includeReturnValueParameter)
                {
                    // Only position 0 is examined; a return value parameter at any other position
                    // is kept.
                    if (cmd.Parameters[0].Direction == ParameterDirection.ReturnValue)
                        cmd.Parameters.RemoveAt(0);
                }

                // Copied out to a plain array because the command and connection are disposed when
                // this block ends.
                OracleParameter[] discoveredParameters = new OracleParameter[cmd.Parameters.Count];

                cmd.Parameters.CopyTo(discoveredParameters, 0);

                return discoveredParameters;
            }
        }

        /// <summary>
        /// Gives each caller its own parameter objects, so setting values or directions on them
        /// never alters the cached array. An empty array yields an empty array.
        /// </summary>
        private static OracleParameter[] CloneParameters(OracleParameter[] originalParameters)
        {


                OracleParameter[] clonedParameters = new OracleParameter[originalParameters.Length];

                for (int i = 0, j = originalParameters.Length; i < j; i++)
                {
                    clonedParameters[i] = (OracleParameter)((ICloneable)originalParameters[i]).Clone();
                }

                return clonedParameters;
        }
        #endregion private methods, variables, and constructors

        #region caching functions

        /// <summary>
        /// add parameter array to the cache
        /// </summary>
        /// <param name="connectionString">a valid connection string for an OracleConnection</param>
        /// <param name="commandText">the stored procedure name or SQL command</param>
        /// <param name="commandParameters">an array of OracleParameters to be cached</param>
        public static void CacheParameterSet(String connectionString, String commandText, params OracleParameter[] commandParameters)
        {
            String hashKey = connectionString + ":" + commandText;

            // Stores the caller's array itself, not copies, so later changes to those parameter
            // objects appear in every clone handed out afterwards. The key has the same form
            // GetSpParameterSet uses without the return value, so caching under a procedure name
            // replaces a discovered set.
            paramCache[hashKey] = commandParameters;
        }

        /// <summary>
        /// Retrieve a parameter array from the cache
        /// </summary>
        /// <param name="connectionString">a valid connection string for an OracleConnection</param>
        /// <param name="commandText">the stored procedure name or SQL command</param>
        /// <returns>t OracleParameter array</returns>
        public static OracleParameter[] GetCachedParameterSet(String connectionString, String commandText)
        {
            String hashKey = connectionString + ":" + commandText;
            OracleParameter[] cachedParameters = (OracleParameter[])paramCache[hashKey];

            // Null means nothing is cached for this pair; unlike GetSpParameterSet, no database
            // lookup is made.
            if (cachedParameters == null)
            {
                return null;
            }
            else
            {
                return CloneParameters(cachedParameters);
            }
        }

        #endregion caching functions


        #region Parameter Discovery Functions

        /// <summary>
        /// Retrieves the set of OracleParameters appropriate for the stored procedure
        /// </summary>
        /// <remarks>
        /// This method will query the database for this information, and then store it in a cache for future requests.
        /// </remarks>
        /// <param name="connectionString">a valid connection string for an OracleConnection</param>
        /// <param name="spName">the name of the stored procedure</param>
        /// <returns>an array of OracleParameters</returns>
        public static OracleParameter[] GetSpParameterSet(String connectionString, String spName)
        {
            return GetSpParameterSet(connectionString, spName, false);
        }

        /// <summary>
        /// Retrieves the set of OracleParameters appropriate for the stored procedure
        /// </summary>
        /// <remarks>
        /// This method will query the database for this information, and then store it in a cache for future requests.
        /// </remarks>
        /// <param name="connectionString">a valid connection string for an OracleConnection</param>
        /// <param name="spName">the name of the stored procedure</param>
        /// <param name="includeReturnValueParameter">a bool value indicating whether the return value parameter should be included in the results</param>
        /// <returns>an array of OracleParameters</returns>
        public static OracleParameter[] GetSpParameterSet(String connectionString, String spName, Boolean includeReturnValueParameter)
        {
            // The suffix keeps sets with and without the return value parameter apart. Example:
            // "cs:GET_USER" and "cs:GET_USER:include ReturnValue Parameter" are two separate
            // entries.
            String hashKey = connectionString + ":" + spName + (includeReturnValueParameter ? ":include ReturnValue Parameter" : "");

            OracleParameter[] cachedParameters = (OracleParameter[])paramCache[hashKey];
            if (cachedParameters == null)
            {
                // Two callers that miss at the same time may both query the database; the later
                // store replaces the earlier one.
                cachedParameters = (OracleParameter[])(paramCache[hashKey] = DiscoverSpParameterSet(connectionString, spName, includeReturnValueParameter));
            }

            // Clones are returned even on a fresh discovery, so the cached array itself is never
            // handed out.
            return CloneParameters(cachedParameters);
        }

        #endregion Parameter Discovery Functions

    }
}
