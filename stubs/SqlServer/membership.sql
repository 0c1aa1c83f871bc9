-- SQL Server stand-in: the part of the ASP.NET membership schema that Mono's SqlMembershipProvider
-- calls (looking a user up by name or id), as PostgreSQL tables and functions in schema dbo.
CREATE SCHEMA IF NOT EXISTS dbo;

CREATE TABLE dbo.aspnet_Users (
  UserId uuid PRIMARY KEY,
  UserName text NOT NULL UNIQUE,
  LastActivityDate timestamp NOT NULL DEFAULT '1754-01-01'
);

CREATE TABLE dbo.aspnet_Membership (
  UserId uuid PRIMARY KEY REFERENCES dbo.aspnet_Users,
  Password text NOT NULL,
  PasswordFormat integer NOT NULL DEFAULT 0,
  Email text,
  PasswordQuestion text,
  Comment text,
  IsApproved boolean NOT NULL DEFAULT true,
  IsLockedOut boolean NOT NULL DEFAULT false,
  CreateDate timestamp NOT NULL DEFAULT now(),
  LastLoginDate timestamp NOT NULL DEFAULT '1754-01-01',
  LastPasswordChangedDate timestamp NOT NULL DEFAULT '1754-01-01',
  LastLockoutDate timestamp NOT NULL DEFAULT '1754-01-01'
);

-- Return status 0: the schema is compatible.
CREATE FUNCTION dbo.aspnet_CheckSchemaVersion(Feature text DEFAULT NULL, CompatibleSchemaVersion text DEFAULT NULL)
RETURNS integer LANGUAGE sql AS $$ SELECT 0 $$;

CREATE FUNCTION dbo.aspnet_Membership_GetUserByName(ApplicationName text DEFAULT NULL, UserName text DEFAULT NULL,
  CurrentTimeUtc timestamp DEFAULT NULL, UpdateLastActivity boolean DEFAULT false)
RETURNS TABLE (Email text, PasswordQuestion text, Comment text, IsApproved boolean, CreateDate timestamp,
  LastLoginDate timestamp, LastActivityDate timestamp, LastPasswordChangedDate timestamp, UserId uuid,
  IsLockedOut boolean, LastLockoutDate timestamp)
LANGUAGE sql AS $$
  UPDATE dbo.aspnet_Users SET LastActivityDate = $3 WHERE $4 AND lower(UserName) = lower($2);
  SELECT m.Email, m.PasswordQuestion, m.Comment, m.IsApproved, m.CreateDate, m.LastLoginDate, u.LastActivityDate,
         m.LastPasswordChangedDate, u.UserId, m.IsLockedOut, m.LastLockoutDate
  FROM dbo.aspnet_Users u JOIN dbo.aspnet_Membership m ON m.UserId = u.UserId
  WHERE lower(u.UserName) = lower($2);
$$;

CREATE FUNCTION dbo.aspnet_Membership_GetUserByUserId(UserId uuid DEFAULT NULL, CurrentTimeUtc timestamp DEFAULT NULL,
  UpdateLastActivity boolean DEFAULT false)
RETURNS TABLE (Email text, PasswordQuestion text, Comment text, IsApproved boolean, CreateDate timestamp,
  LastLoginDate timestamp, LastActivityDate timestamp, LastPasswordChangedDate timestamp, UserName text,
  IsLockedOut boolean, LastLockoutDate timestamp)
LANGUAGE sql AS $$
  UPDATE dbo.aspnet_Users SET LastActivityDate = $2 WHERE $3 AND UserId = $1;
  SELECT m.Email, m.PasswordQuestion, m.Comment, m.IsApproved, m.CreateDate, m.LastLoginDate, u.LastActivityDate,
         m.LastPasswordChangedDate, u.UserName, m.IsLockedOut, m.LastLockoutDate
  FROM dbo.aspnet_Users u JOIN dbo.aspnet_Membership m ON m.UserId = u.UserId
  WHERE u.UserId = $1;
$$;
