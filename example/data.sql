-- Example data: one site with its active configuration, two users, and a plant with a map and units.
INSERT INTO cfg.SystemLocation VALUES (1, 'primary-site.example');
INSERT INTO cfg.SystemEnvironment VALUES (1, 'Production', 'Live plants', 1, true);
INSERT INTO cfg.Configuration VALUES (1, 'Main', '1.0', 'Production configuration', true, 1);
INSERT INTO cfg.AppDomain VALUES (1, 'Example', 'Example', 'The example program', false, true),
  (2, 'Shared', 'Trinity.Shared', 'Shared by all', true, true);
INSERT INTO cfg.Setting VALUES (1, 'PollIntervalSeconds', '60', 'Seconds between polls', 1, 1, 1, 1),
  (2, 'SiteName', 'North Farm', 'Shown name', 1, 1, 1, 2);

INSERT INTO dbo.aspnet_Users VALUES ('5b7c2b1e-8d1a-4f0e-9a51-0c4e3f1d2a10', 'alice'),
  ('9e2f4d63-1b7a-4c58-8e0d-6a3b5c7d9f21', 'bob');
INSERT INTO dbo.aspnet_Membership (UserId, Password, PasswordFormat) VALUES
  ('5b7c2b1e-8d1a-4f0e-9a51-0c4e3f1d2a10', 'secret', 0), ('9e2f4d63-1b7a-4c58-8e0d-6a3b5c7d9f21', 'letmein', 0);
INSERT INTO dbo.Permission VALUES (1, 'ViewPlants'), (2, 'EditPlants');
INSERT INTO dbo.UserPermission VALUES ('5b7c2b1e-8d1a-4f0e-9a51-0c4e3f1d2a10', 1), ('5b7c2b1e-8d1a-4f0e-9a51-0c4e3f1d2a10', 2),
  ('9e2f4d63-1b7a-4c58-8e0d-6a3b5c7d9f21', 1);

INSERT INTO dbo.Plant VALUES (1, 'North Farm', 'Denmark', 'Wind', 'Owner A', 'Service North');
INSERT INTO dbo.UserPlant VALUES ('5b7c2b1e-8d1a-4f0e-9a51-0c4e3f1d2a10', 1), ('9e2f4d63-1b7a-4c58-8e0d-6a3b5c7d9f21', 1);
INSERT INTO dbo.FileStore VALUES ('c0ffee00-0000-4000-8000-000000000001', 'north-farm.png', 'maps', 48213, '2024-03-01 10:00:00');
INSERT INTO dbo.PlantMap VALUES (1, 1, 56.52, 56.48, 8.10, 8.16, 'c0ffee00-0000-4000-8000-000000000001');
INSERT INTO dbo.PlantUnitType VALUES (1, 'T-3000', 'Large', 1, NULL), (2, 'MET-1', 'Mast', 3, NULL);
INSERT INTO dbo.PlantUnit VALUES (1, 1, 'WTG01', 1, '10.0.0.11', 56.50, 8.12), (2, 1, 'WTG02', 1, '10.0.0.12', 56.51, 8.13),
  (3, 1, 'MET01', 2, '10.0.0.20', 56.49, 8.14);
