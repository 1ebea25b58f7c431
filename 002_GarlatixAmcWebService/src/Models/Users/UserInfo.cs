/*
 * Entity Framework access to a SQLite user database with four tables (users, roles, config records
 * and auto-login tokens), each mapped to a record class by its Table attribute. Create opens a
 * context on a fixed file under the common application data folder. CreateTable makes any table
 * that is absent, so it must run before the first query on a new file.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.IO;
using System.Linq.Expressions;
using System.Web;

namespace Garlatix.AmcWebService.Models.Users
{
    /// <summary>
    /// DBアクセスクラス
    /// </summary>
    public class UserContext : DbContext
    {
        /// <summary>
        /// テーブル
        /// </summary>
        public DbSet<UserInfoRecord> UserInfoTable { get; set; }

        public DbSet<UserRoleRecord> UserRoleTable { get; set; }

        public DbSet<UserConfigRecord> UserConfigTable { get; set; }

        public DbSet<UserTokenRecord> UserTokenTable { get; set; }

        public UserContext(System.Data.Common.DbConnection connection)
            : base(connection, true)
        { }

        public static UserContext Create()
        {
            var basePath = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            basePath = Path.Combine(basePath, "garlatix", "Sxsmp Service", "userinfo.db");
            // The System.Data.SQLite provider must be registered with DbProviderFactories, or
            // GetFactory throws.
            var factory = System.Data.Common.DbProviderFactories.GetFactory("System.Data.SQLite");
            var conn = factory.CreateConnection();
            conn.ConnectionString = $"Data Source={basePath}";
            return new UserContext(conn);
        }

        public void CreateTable()
        {
            // IF NOT EXISTS makes the call safe to repeat, but tables already present are left as
            // they are, so column changes here do not alter an existing file.
            this.Database.ExecuteSqlCommand("CREATE TABLE IF NOT EXISTS 'UserInfoTable' ('Id' TEXT NOT NULL PRIMARY KEY, 'UserName' TEXT NOT NULL, 'Password' TEXT, 'RoleId' TEXT)");
            this.Database.ExecuteSqlCommand("CREATE TABLE IF NOT EXISTS 'UserRoleTable' ('Id' TEXT NOT NULL PRIMARY KEY, 'Name' TEXT NOT NULL)");
            // SQLite accepts the FLAG type name as written, and the bool UseMail property is
            // stored in this column.
            this.Database.ExecuteSqlCommand("CREATE TABLE IF NOT EXISTS 'UserConfigTable' ('Id' TEXT NOT NULL PRIMARY KEY, 'UseMail' FLAG NOT NULL)");
            this.Database.ExecuteSqlCommand("CREATE TABLE IF NOT EXISTS 'UserTokenTable' ('Id' TEXT NOT NULL PRIMARY KEY, 'Token' TEXT NOT NULL)");
        }
    }

    /// <summary>
    /// レコードクラス
    /// </summary>
    [Table("UserInfoTable")]
    public class UserInfoRecord
    {
        [Key]
        [StringLength(int.MaxValue)]
        public string Id { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// No foreign key is declared, so the database does not check RoleId against UserRoleTable.
        /// </summary>
        public string RoleId { get; set; }

        public UserInfoRecord() { }
    }

    /// <summary>
    /// 権限情報記録クラス
    /// </summary>
    [Table("UserRoleTable")]
    public class UserRoleRecord
    {
        [Key]
        public string Id { get; set; }

        /// <summary>
        /// 権限名
        /// </summary>
        public string Name { get; set; }

        public UserRoleRecord() { }
    }

    [Table("UserConfigTable")]
    public class UserConfigRecord
    {
        [Key]
        [StringLength(int.MaxValue)]
        public string Id { get; set; }

        public bool UseMail { get; set; }

        public UserConfigRecord() { }
    }

    [Table("UserTokenTable")]
    public class UserTokenRecord
    {
        [Key]
        [StringLength(int.MaxValue)]
        public string Id { get; set; }

        /// <summary>
        /// 自動ログイン用トークン
        /// </summary>
        public string Token { get; set; }

        public UserTokenRecord() { }
    }
}
