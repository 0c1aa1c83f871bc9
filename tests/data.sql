-- Test data: two locations and environments, configurations, app domains and settings, two users,
-- and plants that each user sees apart.
INSERT INTO cfg.SystemLocation VALUES (1, 'primary-site.example'), (2, 'other-site.example');
INSERT INTO cfg.SystemEnvironment VALUES (1, 'Production', 'Live plants', 1, true), (2, 'Test', 'Test plants', 2, false);
INSERT INTO cfg.Configuration VALUES (1, 'Main', '1.0', 'Production configuration', true, 1),
  (2, 'Trial', '0.9', 'Test configuration', true, 2);
INSERT INTO cfg.AppDomain VALUES (1, 'Service', 'Trinity.Service', 'The service', false, true),
  (2, 'Shared', 'Trinity.Shared', 'Shared by all', true, true), (3, 'Internal', 'Trinity.Internal', 'Not public', false, false);
INSERT INTO cfg.Setting VALUES (1, 'Timeout', '30', 'Seconds', 2, 2, 1, 1), (2, 'SiteName', 'North service', 'Shown name', 1, 1, 1, 1),
  (3, 'Secret', 'hidden', 'Internal key', 3, 3, 1, 3), (4, 'Timeout', '5', 'Seconds', 2, 2, 2, 1),
  (5, 'SiteName', 'North', 'Shown name', 1, 1, 1, 2);
SELECT setval('cfg.systemlocation_systemlocationid_seq', 10), setval('cfg.systemenvironment_systemenvironmentid_seq', 10),
  setval('cfg.configuration_configurationid_seq', 10), setval('cfg.appdomain_appdomainid_seq', 10),
  setval('cfg.setting_settingid_seq', 10);

INSERT INTO dbo.aspnet_Users VALUES ('11111111-1111-1111-1111-111111111111', 'alice'),
  ('22222222-2222-2222-2222-222222222222', 'bob');
INSERT INTO dbo.aspnet_Membership (UserId, Password, PasswordFormat, Email) VALUES
  ('11111111-1111-1111-1111-111111111111', 'secret', 0, 'alice@example.com'),
  ('22222222-2222-2222-2222-222222222222', 'aGFzaGVk', 1, 'bob@example.com');
INSERT INTO dbo.UserProfile VALUES ('11111111-1111-1111-1111-111111111111', 'Alice Operator', 'en-US');
INSERT INTO dbo.Permission VALUES (1, 'ViewPlants'), (2, 'EditPlants');
INSERT INTO dbo.UserPermission VALUES ('11111111-1111-1111-1111-111111111111', 1);

INSERT INTO dbo.Plant VALUES (1, 'North Farm', 'Denmark', 'Wind', 'Owner A', 'Service North'),
  (2, 'South Farm', 'Germany', 'Solar', 'Owner B', 'Service South');
INSERT INTO dbo.UserPlant VALUES ('11111111-1111-1111-1111-111111111111', 1), ('22222222-2222-2222-2222-222222222222', 2);
INSERT INTO dbo.FileStore VALUES ('33333333-3333-3333-3333-333333333333', 'north.png', 'maps', 2048, '2024-03-01 10:00:00');
INSERT INTO dbo.PlantMap VALUES (1, 1, 56.5, 56.25, 8.125, 8.75, '33333333-3333-3333-3333-333333333333');
SELECT setval('dbo.plantmap_plantmapid_seq', 10);
INSERT INTO dbo.AvailabilityAllocationList VALUES (1, 'Standard');
INSERT INTO dbo.AvailabilityAllocation VALUES (1, 100, 'Grid loss', false), (1, 200, 'High wind warning', true);
INSERT INTO dbo.PlantUnitType VALUES (1, 'T-3000', 'Large', 1, 1), (2, 'PPC-1', 'Control', 2, NULL), (3, 'MET-1', 'Mast', 3, NULL);
INSERT INTO dbo.PlantUnit VALUES (1, 1, 'WTG01', 1, '10.0.0.1', 56.4, 8.4), (2, 1, 'wtg01', 1, '10.0.0.2', 56.41, 8.41),
  (3, 1, 'PPC01', 2, '10.0.0.3', 56.42, 8.42), (4, 1, 'MET01', 3, '10.0.0.4', 56.43, 8.43),
  (5, 2, 'WTG01', 1, '10.0.1.1', 48.1, 11.5);
INSERT INTO dbo.SoftwareRevision VALUES (1, 1, '2.1', '2024-01-01'), (2, 1, '2.2', '2024-06-01');
INSERT INTO dbo.AnalogueProperty VALUES (1, 1, 'WindSpeed', 'm/s'), (2, 2, 'ActivePower', 'kW');
INSERT INTO dbo.AnaloguePropertyText VALUES (1, 'en-US', 'Wind speed'), (1, 'da-DK', 'Vindhastighed'), (2, 'en-US', 'Active power');
