-- Tables that the automation service reads and writes through Database/DatabaseAccess.cs, with the
-- columns its SQL names. Columns whose new ids the code reads back with SCOPE_IDENTITY() are
-- identity columns. Run batch by batch between the GO lines (sqlcmd, or stubs/SqlServer --schema).

CREATE SCHEMA [AcqManagement];
GO
CREATE SCHEMA [AcqIntegration];
GO

-- Schedules shared by jobs and cache groups. Dates are yyyymmdd and times hhmmss integers.
CREATE TABLE [dbo].[AUTO_SCHEDULE] (
    [SCHEDULEID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [NAME] nvarchar(250) NULL,
    [ISENABLED] bit NOT NULL,
    [FREQUENCYTYPE] int NOT NULL,
    [FREQUENCYINTERVAL] int NOT NULL,
    [FREQUENCYRELATIVEINTERVAL] int NOT NULL,
    [ACTIVESTARTDATE] int NOT NULL,
    [ACTIVEENDDATE] int NULL,
    [ACTIVESTARTTIME] int NOT NULL,
    [ACTIVEENDTIME] int NULL,
    [FREQUENCYSUBDAYTYPE] int NULL,
    [FREQUENCYSUBDAYINTERVAL] int NOT NULL
);

-- Jobs; LASTSTARTTIME and LASTSUCCESSFULTIME are UTC.
CREATE TABLE [dbo].[AUTO_JOB] (
    [JOBID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [LABEL] nvarchar(250) NULL,
    [DESCRIPTION] nvarchar(max) NULL,
    [SCHEDULEID] int NOT NULL,
    [LASTSTARTTIME] datetime NULL,
    [LASTSUCCESSFULTIME] datetime NULL,
    [SENDMAIL] bit NOT NULL,
    [JOBPROPERTIES] xml NULL
);

CREATE TABLE [dbo].[AUTO_JOBTASK] (
    [JOBTASKID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [JOBID] int NOT NULL,
    [LABEL] nvarchar(250) NULL,
    [DESCRIPTION] nvarchar(max) NULL,
    [ISENABLED] bit NOT NULL,
    [ORDERNUMBER] int NOT NULL,
    [PACKAGEBINARYVALUE] varbinary(max) NULL,
    [PACKAGEBINARYTYPE] nvarchar(100) NULL,
    [STOPONERROR] bit NOT NULL,
    [SENDMAIL] bit NOT NULL
);

-- The run of a job while it is queued or running.
CREATE TABLE [dbo].[AUTO_JOBRUN] (
    [JOBRUNID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [JOBID] int NOT NULL,
    [STARTDATETIME] datetime NOT NULL,
    [JOBRUNDETAILS] xml NULL
);

-- Log entries (LOGDATETIME is UTC), linked to a job or to a cache group.
CREATE TABLE [dbo].[AUTO_LOG] (
    [LOGID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [LOGDATETIME] datetime NOT NULL,
    [MESSAGE] nvarchar(4000) NULL,
    [CONTEXT] nvarchar(100) NULL,
    [LOGTYPEID] int NOT NULL,
    [DESCRIPTION] nvarchar(max) NULL,
    [LOGDETAILS] xml NULL
);

CREATE TABLE [dbo].[AUTO_JOBLOG] (
    [JOBID] int NOT NULL,
    [LOGID] int NOT NULL
);

CREATE TABLE [dbo].[AUTO_CACHEGROUPLOG] (
    [CACHEGROUPID] int NOT NULL,
    [LOGID] int NOT NULL
);

-- Mail templates and the jobs, tasks and cache groups that send them.
CREATE TABLE [dbo].[AUTO_MAILTEMPLATE] (
    [MAILTEMPLATEID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [NAME] nvarchar(250) NULL,
    [MAILDATA] nvarchar(max) NULL,
    [MAILTRIGGEREVENTTYPE] nvarchar(100) NULL
);

CREATE TABLE [dbo].[AUTO_MAILTEMPLATEJOB] (
    [MAILTEMPLATEID] int NOT NULL,
    [JOBID] int NOT NULL
);

CREATE TABLE [dbo].[AUTO_MAILTEMPLATEJOBTASK] (
    [MAILTEMPLATEID] int NOT NULL,
    [JOBTASKID] int NOT NULL
);

CREATE TABLE [dbo].[AUTO_MAILTEMPLATECACHEGROUP] (
    [MAILTEMPLATEID] int NOT NULL,
    [CACHEGROUPID] int NOT NULL
);

-- Mail waiting to be sent, with its attachments.
CREATE TABLE [dbo].[AUTO_MAILQUEUE] (
    [MAILQUEUEID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [MAILDATA] nvarchar(max) NULL
);

CREATE TABLE [dbo].[AUTO_MAILATTACHMENT] (
    [MAILQUEUEID] int NOT NULL,
    [MAILATTACHMENTDATA] nvarchar(max) NULL,
    [MAILATTACHMENTBINARYDATA] varbinary(max) NULL,
    [MAILATTACHMENTBINARYTYPE] nvarchar(100) NULL
);

-- Cache groups and the forms each one caches.
CREATE TABLE [dbo].[AUTO_CACHEGROUP] (
    [CACHEGROUPID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [LABEL] nvarchar(250) NULL,
    [DESCRIPTION] nvarchar(500) NULL,
    [SCHEDULEID] int NOT NULL,
    [SENDMAIL] bit NULL
);

CREATE TABLE [dbo].[AUTO_CACHEGROUPFORM] (
    [CACHEGROUPID] int NOT NULL,
    [CATEGORY] varchar(255) NULL,
    [NAME] varchar(255) NULL,
    [ENABLED] smallint NULL
);

-- Data received from integrations, split into sections processed one by one.
CREATE TABLE [dbo].[AUTO_INTEGRATION] (
    [INTEGRATIONID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [INTEGRATIONDATA] nvarchar(max) NULL,
    [INTEGRATIONTYPE] nvarchar(100) NULL,
    [DATERECEIVED] datetime NULL
);

CREATE TABLE [dbo].[AUTO_INTEGRATIONSECTION] (
    [INTEGRATIONSECTIONID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [INTEGRATIONID] int NOT NULL,
    [INTEGRATIONSECTIONTYPE] nvarchar(100) NULL,
    [ISPROCESSED] bit NOT NULL
);

-- Settings of an acQuire database: profile SYSTEM, values split into 128-character chunks.
CREATE TABLE [dbo].[METADEFAULTS] (
    [PROFILE] varchar(50) NOT NULL,
    [MODULE] varchar(50) NOT NULL,
    [PARNAME] varchar(100) NOT NULL,
    [PARSEQ] int NOT NULL,
    [PARVALUE] varchar(128) NULL
);

CREATE TABLE [dbo].[METAFORMDEFINITION] (
    [NAME] varchar(255) NOT NULL,
    [CATEGORY] varchar(255) NOT NULL,
    [LASTCACHESTARTTIME] datetime NULL
);

-- Settings of a configuration database; SingleValue keeps the type it was written with.
CREATE TABLE [AcqManagement].[Setting] (
    [Context] nvarchar(50) NOT NULL,
    [Name] nvarchar(200) NOT NULL,
    [Datatype] nvarchar(50) NULL,
    [SingleValue] sql_variant NULL,
    [ComplexValue] xml NULL
);

-- Data stores of a configuration database; ConnectionDetails may be encrypted.
CREATE TABLE [AcqIntegration].[DataStore] (
    [DataStoreId] int NOT NULL,
    [Name] nvarchar(250) NULL,
    [Description] nvarchar(500) NULL,
    [ConnectionDetails] nvarchar(max) NULL
);
