-- The tables as EF maps the model of src/Models (both contexts, schema dbo).
CREATE SCHEMA dbo;

CREATE TABLE dbo."AspNetUsers" (
    "Id" text PRIMARY KEY,
    "UserName" text,
    "Email" text,
    "PasswordHash" text,
    "CompanyGuid" uuid NOT NULL
);

CREATE TABLE dbo."Companies" (
    "CompanyId" serial PRIMARY KEY,
    "CompanyGuid" uuid NOT NULL,
    "CompanyName" text
);

CREATE TABLE dbo."Users" (
    "UserId" serial PRIMARY KEY,
    "CompanyGuid" uuid NOT NULL,
    "Email" text,
    "Password" text
);

CREATE TABLE dbo."ClockingMachines" (
    "ClockingMachineId" serial PRIMARY KEY,
    "CompanyGuid" uuid NOT NULL,
    "CellNo" text
);

CREATE TABLE dbo."Resources" (
    "ResourceId" serial PRIMARY KEY,
    "CompanyGuid" uuid NOT NULL,
    "ResourceName" text
);

CREATE TABLE dbo."JobTasks" (
    "TaskId" serial PRIMARY KEY,
    "CompanyGuid" uuid NOT NULL,
    "Name" text,
    "TaskCost" text
);

CREATE TABLE dbo."Jobs" (
    "JobId" serial PRIMARY KEY,
    "CompanyGuid" uuid NOT NULL,
    "JobDescription" text
);

CREATE TABLE dbo."GanttDatas" (
    "Id" serial PRIMARY KEY,
    "Name" text,
    "StartDate" text,
    "EndDate" text,
    "Duration" integer NOT NULL,
    "PercentDone" integer NOT NULL,
    "JobNo" text,
    "CompanyGuid" uuid NOT NULL,
    "ResourceID" text,
    "ResourceName" text
);
