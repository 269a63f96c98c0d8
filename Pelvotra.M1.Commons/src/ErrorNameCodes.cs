/*
 * Keeps the names of error codes as string keys that are matched against descriptions stored in
 * the database.
 */
namespace Pelvotra.M1.Commons
{
    /// <summary>
    /// Represent all the error codes within the system. Every error code MUST contain
    /// an additional entry containing the description of the error code so
    /// when a new code is added,an additional entry MUST be added to the DB.
    /// </summary>
    public struct ErrorNameCodes
    {
        /// <summary>
        /// The constant's name and its stored code differ; lookups must use "DataReadError".
        /// </summary>
        public const string DataAccessError = "DataReadError";
        public const string UpdateRecordError = "UpdateRecordError";
        public const string InsertRecordError = "InsertRecordError";
        public const string DeleteRecordError = "DeleteRecordError";

    }
}
