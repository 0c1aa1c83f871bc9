-- The Trinity database for PostgreSQL: its tables, and one function for each stored procedure that
-- the library calls (schema cfg for the configuration store, dbo for the rest). Parameters may be
-- left out (DEFAULT NULL); a procedure's return status is a function returning integer.
CREATE SCHEMA IF NOT EXISTS cfg;
CREATE SCHEMA IF NOT EXISTS dbo;

-- Configuration store

CREATE TABLE cfg.SystemLocation (
  SystemLocationID serial PRIMARY KEY,
  SystemLocationName text NOT NULL
);

CREATE TABLE cfg.SystemEnvironment (
  SystemEnvironmentID serial PRIMARY KEY,
  SystemEnvironmentName text NOT NULL,
  Description text,
  SystemLocationID integer REFERENCES cfg.SystemLocation,
  IsDefault boolean NOT NULL DEFAULT false
);

CREATE TABLE cfg.Configuration (
  ConfigurationID serial PRIMARY KEY,
  ConfigurationName text NOT NULL,
  Version text,
  Description text,
  IsActive boolean NOT NULL DEFAULT false,
  SystemEnvironmentID integer NOT NULL REFERENCES cfg.SystemEnvironment
);

CREATE TABLE cfg.AppDomain (
  AppDomainID serial PRIMARY KEY,
  AppDomainName text NOT NULL,
  AssemblyName text NOT NULL,
  Description text,
  IsGlobal boolean NOT NULL DEFAULT false,
  IsPublic boolean NOT NULL DEFAULT false
);

CREATE TABLE cfg.AccessLevel (
  AccessLevelID integer PRIMARY KEY,
  AccessLevelName text NOT NULL,
  Description text
);

CREATE TABLE cfg.SettingCategory (
  SettingCategoryID integer PRIMARY KEY,
  SettingCategoryName text NOT NULL,
  Description text
);

CREATE TABLE cfg.Setting (
  SettingID serial PRIMARY KEY,
  Key text NOT NULL,
  Value text,
  Description text,
  SettingCategoryID integer NOT NULL REFERENCES cfg.SettingCategory,
  AccessLevelID integer NOT NULL REFERENCES cfg.AccessLevel,
  ConfigurationID integer NOT NULL REFERENCES cfg.Configuration,
  AppDomainID integer NOT NULL REFERENCES cfg.AppDomain
);

INSERT INTO cfg.AccessLevel VALUES (1, 'Public', 'Readable by every user'), (2, 'Internal', 'Readable by services'),
  (3, 'Restricted', 'Readable by administrators');
INSERT INTO cfg.SettingCategory VALUES (1, 'General', 'General settings'), (2, 'Database', 'Connections and timeouts'),
  (3, 'Security', 'Authentication and permissions');

-- The configuration of an environment, or of every environment for a null id.
CREATE FUNCTION cfg.GetConfigurationList(systemEnvironmentId integer DEFAULT NULL)
RETURNS SETOF cfg.Configuration LANGUAGE sql AS $$
  SELECT * FROM cfg.Configuration WHERE $1 IS NULL OR SystemEnvironmentID = $1 ORDER BY ConfigurationID
$$;

-- The active configuration of the environment, or of the default environment for a null id.
CREATE FUNCTION cfg.GetActiveConfiguration(systemEnvironmentId integer DEFAULT NULL)
RETURNS SETOF cfg.Configuration LANGUAGE sql AS $$
  SELECT c.* FROM cfg.Configuration c JOIN cfg.SystemEnvironment e ON e.SystemEnvironmentID = c.SystemEnvironmentID
  WHERE c.IsActive AND (e.SystemEnvironmentID = $1 OR $1 IS NULL AND e.IsDefault) ORDER BY c.ConfigurationID
$$;

CREATE FUNCTION cfg.GetConfiguration(configurationId integer DEFAULT NULL)
RETURNS SETOF cfg.Configuration LANGUAGE sql AS $$
  SELECT * FROM cfg.Configuration WHERE ConfigurationID = $1
$$;

-- Inserts for a null id, else updates; returns the id.
CREATE FUNCTION cfg.CreateUpdateConfiguration(configurationId integer DEFAULT NULL, configurationName text DEFAULT NULL,
  version text DEFAULT NULL, description text DEFAULT NULL, IsActive boolean DEFAULT false, systemEnvironmentID integer DEFAULT NULL)
RETURNS TABLE (ConfigurationID integer) LANGUAGE sql AS $$
  WITH created AS (
    INSERT INTO cfg.Configuration (ConfigurationName, Version, Description, IsActive, SystemEnvironmentID)
    SELECT $2, $3, $4, $5, $6 WHERE $1 IS NULL RETURNING ConfigurationID),
  updated AS (
    UPDATE cfg.Configuration SET ConfigurationName = $2, Version = $3, Description = $4, IsActive = $5, SystemEnvironmentID = $6
    WHERE ConfigurationID = $1 RETURNING ConfigurationID)
  SELECT ConfigurationID FROM created UNION ALL SELECT ConfigurationID FROM updated
$$;

CREATE FUNCTION cfg.GetSystemLocationList()
RETURNS SETOF cfg.SystemLocation LANGUAGE sql AS $$
  SELECT * FROM cfg.SystemLocation ORDER BY SystemLocationID
$$;

CREATE FUNCTION cfg.GetSystemLocation(systemLocationId integer DEFAULT NULL)
RETURNS SETOF cfg.SystemLocation LANGUAGE sql AS $$
  SELECT * FROM cfg.SystemLocation WHERE SystemLocationID = $1
$$;

CREATE FUNCTION cfg.CreateUpdateSystemLocation(systemLocationId integer DEFAULT NULL, systemLocationName text DEFAULT NULL)
RETURNS TABLE (SystemLocationID integer) LANGUAGE sql AS $$
  WITH created AS (
    INSERT INTO cfg.SystemLocation (SystemLocationName) SELECT $2 WHERE $1 IS NULL RETURNING SystemLocationID),
  updated AS (
    UPDATE cfg.SystemLocation SET SystemLocationName = $2 WHERE SystemLocationID = $1 RETURNING SystemLocationID)
  SELECT SystemLocationID FROM created UNION ALL SELECT SystemLocationID FROM updated
$$;

-- The location of the default environment.
CREATE FUNCTION cfg.GetDefaultLocation()
RETURNS SETOF cfg.SystemLocation LANGUAGE sql AS $$
  SELECT l.* FROM cfg.SystemLocation l JOIN cfg.SystemEnvironment e ON e.SystemLocationID = l.SystemLocationID
  WHERE e.IsDefault LIMIT 1
$$;

CREATE FUNCTION cfg.GetSystemEnvironmentList(systemLocationId integer DEFAULT NULL)
RETURNS SETOF cfg.SystemEnvironment LANGUAGE sql AS $$
  SELECT * FROM cfg.SystemEnvironment WHERE $1 IS NULL OR SystemLocationID = $1 ORDER BY SystemEnvironmentID
$$;

CREATE FUNCTION cfg.GetSystemEnvironment(systemEnvironmentID integer DEFAULT NULL)
RETURNS SETOF cfg.SystemEnvironment LANGUAGE sql AS $$
  SELECT * FROM cfg.SystemEnvironment WHERE SystemEnvironmentID = $1
$$;

CREATE FUNCTION cfg.CreateUpdateSystemEnvironment(systemEnvironmentID integer DEFAULT NULL, systemEnvironmentName text DEFAULT NULL,
  description text DEFAULT NULL, systemLocationID integer DEFAULT NULL)
RETURNS TABLE (SystemEnvironmentID integer) LANGUAGE sql AS $$
  WITH created AS (
    INSERT INTO cfg.SystemEnvironment (SystemEnvironmentName, Description, SystemLocationID)
    SELECT $2, $3, $4 WHERE $1 IS NULL RETURNING SystemEnvironmentID),
  updated AS (
    UPDATE cfg.SystemEnvironment SET SystemEnvironmentName = $2, Description = $3, SystemLocationID = $4
    WHERE SystemEnvironmentID = $1 RETURNING SystemEnvironmentID)
  SELECT SystemEnvironmentID FROM created UNION ALL SELECT SystemEnvironmentID FROM updated
$$;

CREATE FUNCTION cfg.GetDefaultEnvironment()
RETURNS SETOF cfg.SystemEnvironment LANGUAGE sql AS $$
  SELECT * FROM cfg.SystemEnvironment WHERE IsDefault LIMIT 1
$$;

-- The app domains that have settings in the configuration, or all of them for a null id.
CREATE FUNCTION cfg.GetAppDomainList(configurationId integer DEFAULT NULL)
RETURNS SETOF cfg.AppDomain LANGUAGE sql AS $$
  SELECT * FROM cfg.AppDomain a
  WHERE $1 IS NULL OR EXISTS (SELECT 1 FROM cfg.Setting s WHERE s.AppDomainID = a.AppDomainID AND s.ConfigurationID = $1)
  ORDER BY AppDomainID
$$;

-- By id or by assembly name, whichever is given.
CREATE FUNCTION cfg.GetAppDomain(appDomainId integer DEFAULT NULL, assemblyName text DEFAULT NULL)
RETURNS SETOF cfg.AppDomain LANGUAGE sql AS $$
  SELECT * FROM cfg.AppDomain WHERE AppDomainID = $1 OR AssemblyName = $2
$$;

CREATE FUNCTION cfg.CreateUpdateAppDomain(appDomainID integer DEFAULT NULL, appDomainName text DEFAULT NULL,
  assemblyName text DEFAULT NULL, isGlobal boolean DEFAULT false, isPublic boolean DEFAULT false, description text DEFAULT NULL)
RETURNS TABLE (AppDomainID integer) LANGUAGE sql AS $$
  WITH created AS (
    INSERT INTO cfg.AppDomain (AppDomainName, AssemblyName, IsGlobal, IsPublic, Description)
    SELECT $2, $3, $4, $5, $6 WHERE $1 IS NULL RETURNING AppDomainID),
  updated AS (
    UPDATE cfg.AppDomain SET AppDomainName = $2, AssemblyName = $3, IsGlobal = $4, IsPublic = $5, Description = $6
    WHERE AppDomainID = $1 RETURNING AppDomainID)
  SELECT AppDomainID FROM created UNION ALL SELECT AppDomainID FROM updated
$$;

-- The settings of the app domain and of the global ones (of all app domains for a null id), only
-- those of public app domains when asked; the global ones first.
CREATE FUNCTION cfg.GetSettings(configurationID integer DEFAULT NULL, appDomainID integer DEFAULT NULL,
  onlyIncludePublic boolean DEFAULT false)
RETURNS SETOF cfg.Setting LANGUAGE sql AS $$
  SELECT s.* FROM cfg.Setting s JOIN cfg.AppDomain a ON a.AppDomainID = s.AppDomainID
  WHERE s.ConfigurationID = $1 AND ($2 IS NULL OR a.AppDomainID = $2 OR a.IsGlobal) AND (a.IsPublic OR NOT $3)
  ORDER BY a.IsGlobal DESC, s.SettingID
$$;

-- The setting of the key for the app domain, else a global one, in the configuration or, for a
-- null id, the active configuration of the default environment.
CREATE FUNCTION cfg.GetSetting(key text DEFAULT NULL, appDomainAssemblyName text DEFAULT NULL, configurationID integer DEFAULT NULL)
RETURNS SETOF cfg.Setting LANGUAGE sql AS $$
  SELECT s.* FROM cfg.Setting s JOIN cfg.AppDomain a ON a.AppDomainID = s.AppDomainID
  WHERE s.Key = $1 AND (a.AssemblyName = $2 OR a.IsGlobal)
    AND s.ConfigurationID = coalesce($3, (SELECT ConfigurationID FROM cfg.GetActiveConfiguration() LIMIT 1))
  ORDER BY a.AssemblyName = $2 DESC, s.SettingID LIMIT 1
$$;

CREATE FUNCTION cfg.CreateSetting(key text DEFAULT NULL, value text DEFAULT NULL, description text DEFAULT NULL,
  settingCategoryID integer DEFAULT NULL, accessLevelID integer DEFAULT NULL, configurationID integer DEFAULT NULL,
  appDomainID integer DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
  INSERT INTO cfg.Setting (Key, Value, Description, SettingCategoryID, AccessLevelID, ConfigurationID, AppDomainID)
  VALUES ($1, $2, $3, coalesce($4, 1), coalesce($5, 1), $6, $7)
$$;

-- Sets the value; a null category, access level or description keeps the stored one.
CREATE FUNCTION cfg.UpdateSetting(settingID integer DEFAULT NULL, value text DEFAULT NULL, settingCategoryID integer DEFAULT NULL,
  accessLevelID integer DEFAULT NULL, description text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
  UPDATE cfg.Setting SET Value = $2, SettingCategoryID = coalesce($3, SettingCategoryID),
    AccessLevelID = coalesce($4, AccessLevelID), Description = coalesce($5, Description)
  WHERE SettingID = $1
$$;

CREATE FUNCTION cfg.GetAccessLevelList()
RETURNS SETOF cfg.AccessLevel LANGUAGE sql AS $$
  SELECT * FROM cfg.AccessLevel ORDER BY AccessLevelID
$$;

CREATE FUNCTION cfg.GetSettingCategory(settingCategoryID integer DEFAULT NULL)
RETURNS SETOF cfg.SettingCategory LANGUAGE sql AS $$
  SELECT * FROM cfg.SettingCategory WHERE SettingCategoryID = $1
$$;

CREATE FUNCTION cfg.GetSettingCategoryList()
RETURNS SETOF cfg.SettingCategory LANGUAGE sql AS $$
  SELECT * FROM cfg.SettingCategory ORDER BY SettingCategoryID
$$;

-- Application state

CREATE TABLE dbo.AppState (
  Id serial PRIMARY KEY,
  AppName text NOT NULL UNIQUE,
  AppState integer NOT NULL,
  Comment text,
  RowCreatedTime timestamp NOT NULL DEFAULT localtimestamp,
  RowUpdatedTime timestamp NOT NULL DEFAULT localtimestamp
);

CREATE TABLE dbo.AppStateHistory (
  Id serial PRIMARY KEY,
  AppName text NOT NULL,
  AppState integer NOT NULL,
  Comment text,
  RowCreatedTime timestamp NOT NULL DEFAULT localtimestamp
);

-- Stores the app's current state and adds it to the history.
CREATE FUNCTION dbo.UpdateAppState(appName text DEFAULT NULL, appState integer DEFAULT NULL, comment text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
  INSERT INTO dbo.AppState (AppName, AppState, Comment) VALUES ($1, $2, $3)
  ON CONFLICT (AppName) DO UPDATE SET AppState = $2, Comment = $3, RowUpdatedTime = localtimestamp;
  INSERT INTO dbo.AppStateHistory (AppName, AppState, Comment) VALUES ($1, $2, $3);
$$;

-- The state of the app, or of every app for a null name.
CREATE FUNCTION dbo.GetAppState(appName text DEFAULT NULL)
RETURNS TABLE (Id integer, AppName text, AppState integer, RowCreatedTime timestamp, RowUpdatedTime timestamp,
  SecondsSinceLastUpdate bigint, Comment text) LANGUAGE sql AS $$
  SELECT s.Id, s.AppName, s.AppState, s.RowCreatedTime, s.RowUpdatedTime,
    extract(epoch FROM localtimestamp - s.RowUpdatedTime)::bigint, s.Comment
  FROM dbo.AppState s WHERE $1 IS NULL OR s.AppName = $1 ORDER BY s.AppName
$$;

CREATE FUNCTION dbo.GetAppStateHistory(appName text DEFAULT NULL)
RETURNS SETOF dbo.AppStateHistory LANGUAGE sql AS $$
  SELECT * FROM dbo.AppStateHistory WHERE $1 IS NULL OR AppName = $1 ORDER BY Id DESC
$$;

-- Users (membership users of dbo.aspnet_Users), permissions and activity

CREATE TABLE dbo.UserProfile (
  UserID uuid PRIMARY KEY REFERENCES dbo.aspnet_Users,
  FullName text,
  CultureCode text NOT NULL DEFAULT 'en-US'
);

CREATE TABLE dbo.Permission (
  PermissionID serial PRIMARY KEY,
  PermissionName text NOT NULL UNIQUE
);

CREATE TABLE dbo.UserPermission (
  UserID uuid REFERENCES dbo.aspnet_Users,
  PermissionID integer REFERENCES dbo.Permission,
  PRIMARY KEY (UserID, PermissionID)
);

CREATE TABLE dbo.ActivityLog (
  ActivityLogID serial PRIMARY KEY,
  UserID uuid NOT NULL,
  ActivityTimeStamp timestamp NOT NULL,
  ActivityID integer NOT NULL,
  ActivityDescription text,
  ActivityDuration double precision NOT NULL
);

CREATE FUNCTION dbo.GetUserProfile(UserID uuid DEFAULT NULL)
RETURNS TABLE (UserID uuid, UserName text, FullName text, CultureCode text, LastLoginDate timestamp) LANGUAGE sql AS $$
  SELECT u.UserId, u.UserName, p.FullName, p.CultureCode, m.LastLoginDate
  FROM dbo.aspnet_Users u JOIN dbo.UserProfile p ON p.UserID = u.UserId JOIN dbo.aspnet_Membership m ON m.UserId = u.UserId
  WHERE u.UserId = $1
$$;

-- Return status 1 when the user holds the permission, else 0.
CREATE FUNCTION dbo.CheckPermission(userName text DEFAULT NULL, permissionName text DEFAULT NULL)
RETURNS integer LANGUAGE sql AS $$
  SELECT count(*)::integer FROM dbo.aspnet_Users u JOIN dbo.UserPermission up ON up.UserID = u.UserId
  JOIN dbo.Permission p ON p.PermissionID = up.PermissionID WHERE lower(u.UserName) = lower($1) AND p.PermissionName = $2
$$;

-- Records the login as the user's last login.
CREATE FUNCTION dbo.Trinity_LoginAction(UserId uuid DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
  UPDATE dbo.aspnet_Membership SET LastLoginDate = localtimestamp WHERE UserId = $1
$$;

CREATE FUNCTION dbo.Permission_GetPassword(UserName text DEFAULT NULL)
RETURNS TABLE (Password text, PasswordFormat integer) LANGUAGE sql AS $$
  SELECT m.Password, m.PasswordFormat FROM dbo.aspnet_Users u JOIN dbo.aspnet_Membership m ON m.UserId = u.UserId
  WHERE lower(u.UserName) = lower($1)
$$;

CREATE FUNCTION dbo.Trinity_CreateActivityLog(UserID uuid DEFAULT NULL, ActivityTimeStamp timestamp DEFAULT NULL,
  ActivityId integer DEFAULT NULL, ActivityDescription text DEFAULT NULL, ActivityDuration double precision DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
  INSERT INTO dbo.ActivityLog (UserID, ActivityTimeStamp, ActivityID, ActivityDescription, ActivityDuration)
  VALUES ($1, $2, $3, $4, $5)
$$;

-- Plants and what each user may see of them

CREATE TABLE dbo.Plant (
  PlantID serial PRIMARY KEY,
  PlantName text NOT NULL,
  Country text,
  BusinessUnit text,
  PlantOwner text,
  ServiceOrganization text
);

CREATE TABLE dbo.UserPlant (
  UserID uuid REFERENCES dbo.aspnet_Users,
  PlantID integer REFERENCES dbo.Plant,
  PRIMARY KEY (UserID, PlantID)
);

CREATE TABLE dbo.FileStore (
  FileGUID uuid PRIMARY KEY,
  FileName text NOT NULL,
  FileDirectory text NOT NULL,
  FileSize bigint,
  FileImported timestamp NOT NULL
);

CREATE TABLE dbo.PlantMap (
  PlantMapID serial PRIMARY KEY,
  PlantID integer NOT NULL REFERENCES dbo.Plant,
  LatitudeTop numeric(9,6) NOT NULL,
  LatitudeBottom numeric(9,6) NOT NULL,
  LongitudeLeft numeric(9,6) NOT NULL,
  LongitudeRight numeric(9,6) NOT NULL,
  ImageFileGUID uuid REFERENCES dbo.FileStore
);

CREATE TABLE dbo.PlantUnitTypeCategory (
  PlantUnitTypeCategoryID integer PRIMARY KEY,
  PlantUnitTypeCategoryName text NOT NULL
);

CREATE TABLE dbo.AvailabilityAllocationList (
  AvailabilityAllocationListID serial PRIMARY KEY,
  AvailabilityAllocationListName text NOT NULL
);

CREATE TABLE dbo.AvailabilityAllocation (
  AvailabilityAllocationListID integer REFERENCES dbo.AvailabilityAllocationList,
  EventCode integer,
  Description text,
  IsWarning boolean NOT NULL DEFAULT false,
  PRIMARY KEY (AvailabilityAllocationListID, EventCode)
);

CREATE TABLE dbo.PlantUnitType (
  PlantUnitTypeID serial PRIMARY KEY,
  PlantUnitTypeName text NOT NULL,
  PlantUnitFamily text,
  PlantUnitTypeCategoryID integer NOT NULL REFERENCES dbo.PlantUnitTypeCategory,
  AvailabilityAllocationListID integer REFERENCES dbo.AvailabilityAllocationList
);

CREATE TABLE dbo.PlantUnit (
  PlantUnitID serial PRIMARY KEY,
  PlantID integer NOT NULL REFERENCES dbo.Plant,
  PlantUnitName text NOT NULL,
  PlantUnitTypeID integer NOT NULL REFERENCES dbo.PlantUnitType,
  NetworkAddress text,
  Latitude numeric(9,6),
  Longitude numeric(9,6)
);

CREATE TABLE dbo.SoftwareRevision (
  SoftwareRevisionID serial PRIMARY KEY,
  PlantUnitID integer NOT NULL REFERENCES dbo.PlantUnit,
  RevisionName text NOT NULL,
  Installed timestamp NOT NULL
);

CREATE TABLE dbo.AnalogueProperty (
  AnaloguePropertyID serial PRIMARY KEY,
  PlantUnitTypeCategoryID integer NOT NULL REFERENCES dbo.PlantUnitTypeCategory,
  PropertyName text NOT NULL,
  Unit text
);

CREATE TABLE dbo.AnaloguePropertyText (
  AnaloguePropertyID integer REFERENCES dbo.AnalogueProperty,
  CultureCode text,
  Description text NOT NULL,
  PRIMARY KEY (AnaloguePropertyID, CultureCode)
);

CREATE TABLE dbo.TurbineState (TurbineStateID integer PRIMARY KEY, TurbineStateName text NOT NULL, Description text);
CREATE TABLE dbo.YawState (YawStateID integer PRIMARY KEY, YawStateName text NOT NULL, Description text);
CREATE TABLE dbo.RegulationMode (RegulationModeID integer PRIMARY KEY, RegulationModeName text NOT NULL, Description text);

INSERT INTO dbo.PlantUnitTypeCategory VALUES (1, 'Turbine'), (2, 'PPC'), (3, 'MET');
INSERT INTO dbo.TurbineState VALUES (0, 'Stopped', 'The turbine is stopped'), (1, 'Starting', 'The turbine is starting'),
  (2, 'Running', 'The turbine produces power'), (3, 'Error', 'The turbine is stopped by an error');
INSERT INTO dbo.YawState VALUES (0, 'Idle', 'The nacelle is not yawing'), (1, 'Yawing', 'The nacelle follows the wind'),
  (2, 'Untwisting', 'The nacelle untwists its cables');
INSERT INTO dbo.RegulationMode VALUES (0, 'None', 'No regulation'), (1, 'Active power', 'Limits the active power'),
  (2, 'Reactive power', 'Controls the reactive power');

-- Each plant unit with its plant and type, once for each user who may see the plant.
CREATE VIEW dbo.VisiblePlantUnit AS
  SELECT up.UserID, u.PlantUnitID, u.PlantUnitName, u.NetworkAddress, u.Latitude, u.Longitude, p.PlantID, p.PlantName,
    t.PlantUnitTypeID, t.PlantUnitTypeName, t.PlantUnitFamily, c.PlantUnitTypeCategoryID, c.PlantUnitTypeCategoryName
  FROM dbo.PlantUnit u JOIN dbo.Plant p ON p.PlantID = u.PlantID JOIN dbo.UserPlant up ON up.PlantID = p.PlantID
  JOIN dbo.PlantUnitType t ON t.PlantUnitTypeID = u.PlantUnitTypeID
  JOIN dbo.PlantUnitTypeCategory c ON c.PlantUnitTypeCategoryID = t.PlantUnitTypeCategoryID;

CREATE FUNCTION dbo.GetPlantList(adminUserID uuid DEFAULT NULL)
RETURNS SETOF dbo.Plant LANGUAGE sql AS $$
  SELECT p.* FROM dbo.Plant p JOIN dbo.UserPlant up ON up.PlantID = p.PlantID WHERE up.UserID = $1 ORDER BY p.PlantID
$$;

CREATE FUNCTION dbo.TRINITY_GetPlantProperties(userID uuid DEFAULT NULL, plantID integer DEFAULT NULL)
RETURNS SETOF dbo.Plant LANGUAGE sql AS $$
  SELECT * FROM dbo.GetPlantList($1) WHERE PlantID = $2
$$;

CREATE FUNCTION dbo.TRINITY_GetPlantMapInfo(userID uuid DEFAULT NULL, plantID integer DEFAULT NULL)
RETURNS TABLE (PlantMapID integer, LatitudeTop numeric, LatitudeBottom numeric, LongitudeLeft numeric, LongitudeRight numeric,
  ImageFileGUID uuid, ImageFileName text, ImageFileDirectory text, ImageFileSize bigint, ImageFileImported timestamp)
LANGUAGE sql AS $$
  SELECT m.PlantMapID, m.LatitudeTop, m.LatitudeBottom, m.LongitudeLeft, m.LongitudeRight,
    f.FileGUID, f.FileName, f.FileDirectory, f.FileSize, f.FileImported
  FROM dbo.PlantMap m LEFT JOIN dbo.FileStore f ON f.FileGUID = m.ImageFileGUID
  WHERE m.PlantID IN (SELECT PlantID FROM dbo.GetPlantList($1)) AND m.PlantID = $2
  ORDER BY m.PlantMapID LIMIT 1
$$;

-- Inserts for a null map id, else updates; returns the map id.
CREATE FUNCTION dbo.TRINITY_InsertUpdatePlantMapInfo(userID uuid DEFAULT NULL, plantMapID integer DEFAULT NULL,
  plantID integer DEFAULT NULL, latitudeTop double precision DEFAULT NULL, latitudeBottom double precision DEFAULT NULL,
  longitudeLeft double precision DEFAULT NULL, longitudeRight double precision DEFAULT NULL, imageFileGUID uuid DEFAULT NULL)
RETURNS TABLE (PlantMapID integer) LANGUAGE sql AS $$
  WITH created AS (
    INSERT INTO dbo.PlantMap (PlantID, LatitudeTop, LatitudeBottom, LongitudeLeft, LongitudeRight, ImageFileGUID)
    SELECT $3, $4, $5, $6, $7, $8 WHERE $2 IS NULL RETURNING PlantMapID),
  updated AS (
    UPDATE dbo.PlantMap SET PlantID = $3, LatitudeTop = $4, LatitudeBottom = $5, LongitudeLeft = $6, LongitudeRight = $7,
      ImageFileGUID = $8 WHERE PlantMapID = $2 RETURNING PlantMapID)
  SELECT PlantMapID FROM created UNION ALL SELECT PlantMapID FROM updated
$$;

-- The visible plants that have units of the category (any category for a null name).
CREATE FUNCTION dbo.GetPlantTree(userID uuid DEFAULT NULL, plantUnitCategory text DEFAULT NULL)
RETURNS TABLE (PlantID integer, PlantName text) LANGUAGE sql AS $$
  SELECT DISTINCT PlantID, PlantName FROM dbo.VisiblePlantUnit WHERE UserID = $1 AND ($2 IS NULL OR PlantUnitTypeCategoryName = $2)
  ORDER BY PlantID
$$;

-- The visible units of the category under their plants.
CREATE FUNCTION dbo.GetPlantUnitTree(userID uuid DEFAULT NULL, plantUnitCategory text DEFAULT NULL)
RETURNS TABLE (PlantID integer, PlantName text, PlantUnitID integer, PlantUnitName text, PlantUnitTypeCategoryName text)
LANGUAGE sql AS $$
  SELECT PlantID, PlantName, PlantUnitID, PlantUnitName, PlantUnitTypeCategoryName FROM dbo.VisiblePlantUnit
  WHERE UserID = $1 AND ($2 IS NULL OR PlantUnitTypeCategoryName = $2) ORDER BY PlantID, PlantUnitID
$$;

CREATE FUNCTION dbo.TRINITY_GetPlantUnitProperties(userID uuid DEFAULT NULL, plantUnitID integer DEFAULT NULL)
RETURNS SETOF dbo.VisiblePlantUnit LANGUAGE sql AS $$
  SELECT * FROM dbo.VisiblePlantUnit WHERE UserID = $1 AND PlantUnitID = $2
$$;

CREATE FUNCTION dbo.TRINITY_GetPlantUnits(userID uuid DEFAULT NULL, plantID integer DEFAULT NULL)
RETURNS SETOF dbo.VisiblePlantUnit LANGUAGE sql AS $$
  SELECT * FROM dbo.VisiblePlantUnit WHERE UserID = $1 AND PlantID = $2 ORDER BY PlantUnitID
$$;

CREATE FUNCTION dbo.PlantInspector_PlantUnits(userID uuid DEFAULT NULL, plantID integer DEFAULT NULL, plantUnitID integer DEFAULT NULL)
RETURNS SETOF dbo.VisiblePlantUnit LANGUAGE sql AS $$
  SELECT * FROM dbo.VisiblePlantUnit WHERE UserID = $1 AND PlantID = $2 AND PlantUnitID = $3
$$;

-- Each plant unit with its plant and type.
CREATE VIEW dbo.PlantUnitDetail AS
  SELECT u.PlantUnitID, u.PlantUnitName, u.NetworkAddress, u.Latitude, u.Longitude, p.PlantID, p.PlantName,
    t.PlantUnitTypeName, t.PlantUnitFamily, t.PlantUnitTypeCategoryID
  FROM dbo.PlantUnit u JOIN dbo.Plant p ON p.PlantID = u.PlantID JOIN dbo.PlantUnitType t ON t.PlantUnitTypeID = u.PlantUnitTypeID;

CREATE FUNCTION dbo.TRINITY_GetTurbineDetails(plantUnitID integer DEFAULT NULL)
RETURNS SETOF dbo.PlantUnitDetail LANGUAGE sql AS $$
  SELECT * FROM dbo.PlantUnitDetail WHERE PlantUnitID = $1 AND PlantUnitTypeCategoryID = 1
$$;

CREATE FUNCTION dbo.TRINITY_GetPPCDetails(plantUnitID integer DEFAULT NULL)
RETURNS SETOF dbo.PlantUnitDetail LANGUAGE sql AS $$
  SELECT * FROM dbo.PlantUnitDetail WHERE PlantUnitID = $1 AND PlantUnitTypeCategoryID = 2
$$;

CREATE FUNCTION dbo.TRINITY_GetMETDetails(plantUnitID integer DEFAULT NULL)
RETURNS SETOF dbo.PlantUnitDetail LANGUAGE sql AS $$
  SELECT * FROM dbo.PlantUnitDetail WHERE PlantUnitID = $1 AND PlantUnitTypeCategoryID = 3
$$;

CREATE FUNCTION dbo.GetSoftwareRevisionHistory(userID uuid DEFAULT NULL, plantUnitID integer DEFAULT NULL)
RETURNS SETOF dbo.SoftwareRevision LANGUAGE sql AS $$
  SELECT * FROM dbo.SoftwareRevision WHERE PlantUnitID IN (SELECT PlantUnitID FROM dbo.VisiblePlantUnit WHERE UserID = $1)
    AND PlantUnitID = $2 ORDER BY Installed DESC
$$;

-- The unit's type properties; a null list id for a unit whose type has no availability allocation list.
CREATE FUNCTION dbo.GetTurbinePropertiesForPlantUnitExplorer(plantUnitID integer DEFAULT NULL)
RETURNS TABLE (PlantUnitID integer, PlantUnitTypeName text, PlantUnitFamily text, AvailabilityAllocationListID integer)
LANGUAGE sql AS $$
  SELECT u.PlantUnitID, t.PlantUnitTypeName, t.PlantUnitFamily, t.AvailabilityAllocationListID
  FROM dbo.PlantUnit u JOIN dbo.PlantUnitType t ON t.PlantUnitTypeID = u.PlantUnitTypeID
  WHERE u.PlantUnitID = $1
$$;

-- The event codes of the list, warnings left out unless asked for.
CREATE FUNCTION dbo.GetAvailabilityAllocationList(adminUserID uuid DEFAULT NULL, availAbilityAllocationListID integer DEFAULT NULL,
  includeWarnings boolean DEFAULT true, softwareRevisionID integer DEFAULT NULL, plantUnitID integer DEFAULT NULL)
RETURNS SETOF dbo.AvailabilityAllocation LANGUAGE sql AS $$
  SELECT * FROM dbo.AvailabilityAllocation WHERE AvailabilityAllocationListID = $2 AND ($3 OR NOT IsWarning) ORDER BY EventCode
$$;

CREATE FUNCTION dbo.GetAllTurbineStates()
RETURNS SETOF dbo.TurbineState LANGUAGE sql AS $$ SELECT * FROM dbo.TurbineState ORDER BY TurbineStateID $$;

CREATE FUNCTION dbo.GetYawStateList()
RETURNS SETOF dbo.YawState LANGUAGE sql AS $$ SELECT * FROM dbo.YawState ORDER BY YawStateID $$;

CREATE FUNCTION dbo.GetRegulationModeDescriptions()
RETURNS SETOF dbo.RegulationMode LANGUAGE sql AS $$ SELECT * FROM dbo.RegulationMode ORDER BY RegulationModeID $$;

-- Coordinates come as text with a decimal point; an unknown unit is user error 50001.
CREATE FUNCTION dbo.TRINITY_UpdatePlantUnitLocation(plantUnitID integer DEFAULT NULL, latitude text DEFAULT NULL,
  longitude text DEFAULT NULL)
RETURNS void LANGUAGE plpgsql AS $$
BEGIN
  UPDATE dbo.PlantUnit u SET Latitude = $2::numeric, Longitude = $3::numeric WHERE u.PlantUnitID = $1;
  IF NOT FOUND THEN
    RAISE EXCEPTION 'Plant unit % does not exist', $1 USING ERRCODE = '50001';
  END IF;
END
$$;

-- True when the comma-separated list holds the value; null for a null list.
CREATE FUNCTION dbo.InList(list text, value text)
RETURNS boolean LANGUAGE sql AS $$
  SELECT $2 IN (SELECT trim(item) FROM unnest(string_to_array($1, ',')) item) WHERE $1 IS NOT NULL
$$;

-- The visible units that match every given filter with returnIntersection, else any given filter.
CREATE FUNCTION dbo.GetPlantUnitsByCategories(userID uuid DEFAULT NULL, businessUnits text DEFAULT NULL,
  plantOwners text DEFAULT NULL, countries text DEFAULT NULL, serviceOrganizations text DEFAULT NULL,
  plantUnitFamilies text DEFAULT NULL, plantUnitTypes text DEFAULT NULL, plants text DEFAULT NULL,
  plantUnits text DEFAULT NULL, returnIntersection boolean DEFAULT false)
RETURNS TABLE (PlantUnitID integer, PlantID integer) LANGUAGE sql AS $$
  SELECT v.PlantUnitID, v.PlantID FROM dbo.VisiblePlantUnit v JOIN dbo.Plant p ON p.PlantID = v.PlantID,
    LATERAL (VALUES (dbo.InList($2, p.BusinessUnit)), (dbo.InList($3, p.PlantOwner)), (dbo.InList($4, p.Country)),
      (dbo.InList($5, p.ServiceOrganization)), (dbo.InList($6, v.PlantUnitFamily)), (dbo.InList($7, v.PlantUnitTypeName)),
      (dbo.InList($8, v.PlantID::text)), (dbo.InList($9, v.PlantUnitID::text))) AS f(matches)
  WHERE v.UserID = $1
  GROUP BY v.PlantUnitID, v.PlantID
  HAVING CASE WHEN $10 THEN coalesce(bool_and(matches), true) ELSE coalesce(bool_or(matches), false) END
  ORDER BY v.PlantUnitID
$$;

CREATE FUNCTION dbo.GetAnalogueProperties(plantUnitTypeCategoryID integer DEFAULT NULL, cultureCode text DEFAULT NULL)
RETURNS TABLE (AnaloguePropertyID integer, PropertyName text, Unit text, Description text) LANGUAGE sql AS $$
  SELECT a.AnaloguePropertyID, a.PropertyName, a.Unit, t.Description
  FROM dbo.AnalogueProperty a JOIN dbo.AnaloguePropertyText t ON t.AnaloguePropertyID = a.AnaloguePropertyID
  WHERE a.PlantUnitTypeCategoryID = $1 AND t.CultureCode = $2 ORDER BY a.AnaloguePropertyID
$$;
