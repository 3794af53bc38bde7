/*
 * Loads the employee list for display. It prefers each active employee's most recent time
 * registration and falls back to a plain list of active employees. A single T-SQL batch decides
 * which shape to return: registration rows with start and stop times, or just ID and name.
 * GetEmployeesRaw reads whichever result set arrives and tells the two shapes apart by column
 * count, so callers get one list either way.
 */
using Microsoft.Extensions.Logging;
using DraleRel.DbContext;
using DraleRel.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Microsoft.Data.SqlClient;

namespace DraleRel.Repositories.Employees
{
    public class EmployeeRepository
    {
        /// <summary>
        /// GetEmployeesRaw opens and disposes its own connection from this context on every call.
        /// </summary>
        private readonly DatabaseContext _databaseContext;
        private readonly ILogger<EmployeeRepository> _logger;

        public EmployeeRepository(DatabaseContext databaseContext, ILogger<EmployeeRepository> logger)
        {
            _databaseContext = databaseContext;
            _logger = logger;
        }

        public List<EmployeeModel> GetEmployeesRaw()
        {
            var results = new List<EmployeeModel>();

            try
            {
                using (var connection = _databaseContext.GetConnection())
                {
                    connection.Open();

                    // The registration query runs only when the TimeRegistrations table exists and
                    // at least one registration that started within the last month is still open;
                    // otherwise every branch ends in the same active-employee list. The latest
                    // registration per employee is picked by highest TimeRegistrationID, not by
                    // StartTime. The WHERE on e drops rows whose employee is missing, not in
                    // EmploymentStatus 0, or not active.
                    string sql = @"
                IF EXISTS (SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = N'TimeRegistrations') 
                BEGIN 
                    IF (SELECT COUNT(TimeRegistrationID) FROM TimeRegistrations 
                        WHERE StartTime IS NOT NULL AND StopTime IS NULL 
                        AND StartTime > DATEADD(MONTH, -1, GETDATE())) > 0 
                    BEGIN 
                        SELECT e.EmployeeID, e.Name, tr.StartTime, tr.StopTime
                        FROM (
                            SELECT MAX(TimeRegistrationID) AS TimeRegID
                            FROM TimeRegistrations
                            GROUP BY EmployeeID
                        ) AS latest
                        LEFT JOIN TimeRegistrations tr ON tr.TimeRegistrationID = latest.TimeRegID
                        LEFT JOIN Employees e ON tr.EmployeeID = e.EmployeeID
                        WHERE e.EmploymentStatus = 0 AND e.Active = 1;

                        IF @@ROWCOUNT = 0 
                        BEGIN 
                            SELECT EmployeeID, Name FROM Employees WHERE Active = 1;
                        END
                    END 
                    ELSE 
                    BEGIN 
                        SELECT EmployeeID, Name FROM Employees WHERE Active = 1;
                    END
                END 
                ELSE 
                BEGIN 
                    SELECT EmployeeID, Name FROM Employees WHERE Active = 1;
                END";

                    using (var command = new Microsoft.Data.SqlClient.SqlCommand(sql, connection))
                    using (var reader = command.ExecuteReader())
                    {
                        // When the time-registration query matches no employee, its empty result
                        // set comes before the fallback list, so the reader moves on to that one.
                        while (reader.Read() || (reader.NextResult() && reader.Read()))
                        {
                            var model = new EmployeeModel
                            {
                                Id = reader.GetInt32(0),
                                Name = reader.GetString(1)
                            };

                            // Only the registration query returns more than two columns. For
                            // example, a row (7, name, start, NULL) gives StopTime null and so
                            // Active true, while a row with a stop time gives Active false.
                            if (reader.FieldCount > 2)
                            {
                                model.StartTime = reader.GetDateTime(2);
                                model.StopTime = reader.IsDBNull(3) ? null : reader.GetDateTime(3);
                                model.Active = model.StopTime == null; // Calculate active based on StopTime
                            }
                            else
                            {
                                model.Active = true; // Default for fallback query
                            }

                            results.Add(model);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown, so callers never receive a partially filled
                // list.
                _logger.LogError(ex, "Failed to fetch employees from EmployeeRepository.");
                throw;
            }

            return results;
        }
    }
}
