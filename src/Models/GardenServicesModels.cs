/*
 * Defines an EF6 model of companies, users, clocking machines, resources, tasks, jobs and Gantt
 * rows. Its context opens the same DefaultConnection as the identity context. Each entity carries
 * a CompanyGuid, the value Register gives every new account, so that rows can be grouped per
 * company; no foreign key or check here ties them together. Keys follow EF naming conventions
 * (CompanyId, ClockingMachineId, ResourceId, JobId, Id). Users and JobTask need [Key] because
 * UserId and TaskId match neither their class names nor plain Id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;

namespace WebGardenService.Models
{
    public class GardenServicesContext : DbContext
    {
        public GardenServicesContext()
            : base("DefaultConnection")
        {
        }

        public DbSet<Company> Companies { get; set; }
        public DbSet<Users> Userses { get; set; }
        public DbSet<ClockingMachine> ClockingMachines { get; set; }
        public DbSet<Resource> Resources { get; set; }
        public DbSet<JobTask> Tasks { get; set; }
        public DbSet<Job> Jobs { get; set; }
        public DbSet<GanttData> GanttDatas { get; set; }
    }

    public class Company
    {
        public int CompanyId { get; set; }
        public Guid CompanyGuid { get; set; }
        public string CompanyName { get; set; }
    }

    public class Users
    {
        [Key]
        public int UserId { get; set; }
        public Guid CompanyGuid { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }

    public class ClockingMachine
    {
        public int ClockingMachineId { get; set; }
        public Guid CompanyGuid { get; set; }
        public string CellNo { get; set; }
    }

    public class Resource
    {
        public int ResourceId { get; set; }
        public Guid CompanyGuid { get; set; }
        public string ResourceName { get; set; }
    }

    public class JobTask
    {
        [Key]
        public int TaskId { get; set; }
        public Guid CompanyGuid { get; set; }
        public string Name { get; set; }
        public string TaskCost { get; set; }
    }

    public class Job
    {
        public int JobId { get; set; }
        public Guid CompanyGuid { get; set; }
        public string JobDescription { get; set; }
    }

    public class GanttData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Start and end dates are stored as text, in whatever format callers write them, so the
        /// database compares them as strings, not dates.
        /// </summary>
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public int Duration { get; set; }
        public int PercentDone { get; set; }
        public string JobNo { get; set; }
        public Guid CompanyGuid { get; set; }
        public string ResourceID { get; set; }
        public string ResourceName { get; set; }
    }
}
