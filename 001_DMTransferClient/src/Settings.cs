/*
 * Holds one user's connection and identity settings and fills in two values from the database when
 * it is built. The constructor stores the connection string and user id first because the two
 * lookups after it read them. One lookup counts the user's links to role 1 to decide archive
 * responsibility; the other reads the user's initials.
 */
namespace DMTransferClient
{
    using System;
    using System.Data.SqlClient;

    public class Settings
    {
        /// <summary>
        /// Role id matched in tbUserRoleLnk by hasArchiveResponsibleRoles.
        /// </summary>
        private const int ARKIVANSVROLEID = 1;
        public Settings(string labSakConnectionString, string documentPath, int userId, string username, Guid customerId)
        {
            LabSakConnectionString = labSakConnectionString;
            DocumentPath = documentPath;
            LabsakUserId = userId;
            LabsakUsername = username;
            // These two calls query the database, so building a Settings needs a reachable
            // database.
            IsArchiveResponsible = hasArchiveResponsibleRoles();
            Initials = GetInitials();
            CustomerId = customerId;
        }

        private bool hasArchiveResponsibleRoles()
        {
            // Count(*) always returns one row, so a user with no link gives 0 and false; any count
            // above 0 gives true.
            int count = DBUtils.GetScalarFromSql<Int32>(LabSakConnectionString, @"SELECT Count(*) 
                                FROM tbUserRoleLnk 
                                WHERE User_Id=@UserId 
                                AND RoleId=@RoleId",
                                false,
                                new SqlParameter("UserId", LabsakUserId),
                                new SqlParameter("RoleId", ARKIVANSVROLEID));
            //Archive responsible user role
            return (count > 0);
        }

        private string GetInitials()
        {
            string initials = DBUtils.GetScalarFromSql<String>(LabSakConnectionString, "SELECT Initialer FROM tbBrukere WHERE Id=@UserId", false, new SqlParameter("UserId", LabsakUserId));
            return initials;
        }

        public bool IsArchiveResponsible { get; set; }
        public int LabsakUserId { get; set; }
        public String LabsakUsername { get; set; }
        public String LabSakConnectionString { get; set; }
        public String DocumentPath { get; set; }

        public String Initials { get; set; }
        public Guid CustomerId { get; set; }
    }
}
