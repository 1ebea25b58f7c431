/*
 * Opens the user database in a SQLite file that must already exist and maps its three tables of
 * users, roles and tokens. Unlike EventContext, the constructor creates no tables; CreateTable has
 * to be called on its own.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.Data.Entity;
using System.IO;

namespace Garlatix.AmcManager.Service.Entity
{
    public class UserContext : DbContext
    {
        public DbSet<UserInfoRecord> UserInfoTable { get; set; }
        public DbSet<UserRoleRecord> UserRoleTable { get; set; }
        public DbSet<UserTokenRecord> UserTokenTable { get; set; }

        public UserContext(DbConnection connection) :
            base(connection, true)
        {
        }

        /// <summary>
        /// Returns null when userinfo.db is missing, so callers must check before using the
        /// context.
        /// </summary>
        public static UserContext Create()
        {
            string userInfoPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            userInfoPath = Path.Combine(userInfoPath, "garlatix", "Sxsmp Service", "userinfo.db");

            if (!File.Exists(userInfoPath))
            {
                return null;
            }

            var factory = DbProviderFactories.GetFactory("System.Data.SQLite");
            DbConnection conn = factory.CreateConnection();
            conn.ConnectionString = string.Format("Data Source={0}", userInfoPath);

            return new UserContext(conn);
        }

        /// <summary>
        /// Each statement uses IF NOT EXISTS, so calling this again keeps existing tables and rows,
        /// and does not change a table whose columns differ from these.
        /// </summary>
        public void CreateTable()
        {
            // RoleId holds a UserRoleTable Id by value; no foreign key is declared, so an unknown
            // role id is accepted.
            Database.ExecuteSqlCommand(
                "CREATE TABLE IF NOT EXISTS 'UserInfoTable' (" +
                "'Id' TEXT NOT NULL PRIMARY KEY, " +
                "'UserName' TEXT NOT NULL, " +
                "'Password' TEXT, " +
                "'RoleId' TEXT)"
                );

            Database.ExecuteSqlCommand(
                "CREATE TABLE IF NOT EXISTS 'UserRoleTable' (" +
                "'Id' TEXT NOT NULL PRIMARY KEY, " +
                "'Name' TEXT NOT NULL)"
                );

            Database.ExecuteSqlCommand(
                "CREATE TABLE IF NOT EXISTS 'UserTokenTable' (" +
                "'Id' TEXT NOT NULL PRIMARY KEY, " +
                "'Token' TEXT NOT NULL)"
                );
        }

    }

    [Table("UserInfoTable")]
    public class UserInfoRecord
    {
        /// <summary>
        /// Ids are text keys supplied by the caller; neither the table nor this class generates
        /// them.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        [StringLength(int.MaxValue)]
        public string Id { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string RoleId { get; set; }
    }

    [Table("UserRoleTable")]
    public class UserRoleRecord
    {
        [System.ComponentModel.DataAnnotations.Key]
        public string Id { get; set; }
        public string Name { get; set; }
    }

    [Table("UserTokenTable")]
    public class UserTokenRecord
    {
        [System.ComponentModel.DataAnnotations.Key]
        public string Id { get; set; }
        public string Token { get; set; }
    }
}
