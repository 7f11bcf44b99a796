/*
 * Stores player reports in the "reports" table. Each report links a reporter id and a reported
 * profile id with a reason and a timestamp. The static constructor registers in-memory versions of
 * the two listing queries, and both return reports sorted by ts in ascending order. MayMakeReports
 * limits how often a profile can report by counting its own recent rows.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using javax.persistence;
using java.util;
using java.lang;
using static javax.persistence.Sql;

namespace platform.model.entity
{
    [Entity]
    [Table("reports")]
    [NamedQuery("ReportEntity.findReportsOn", "SELECT r FROM ReportEntity r, Profile p WHERE p.name=? AND p.id=r.reportedId ORDER BY ts ASC")]
    [NamedQuery("ReportEntity.findReports", "SELECT r FROM ReportEntity r ORDER BY ts ASC")]
    public class ReportEntity : BaseEntity<long?>
    {
        private const int ALLOWED_REPORTS_PER_TIMEUNIT = 1;
        private const int HOURS_BETWEEN_REPORTS = 1;

        private static Dao<ReportEntity, long?> dao = new Dao<ReportEntity, long?>();
        [Id, GeneratedValue]
        internal long? id = null;
        [Column("reporter_id")]
        private int? reporterId;
        [Column("reported_id")]
        private int? reportedId;
        private string reason;
        private java.util.Date ts;

        static ReportEntity()
        {
            NamedQueries.Register("ReportEntity.findReportsOn", (em, p) =>
            {
                // Collects the ids of every profile with the given name. If no profile matches,
                // the set is empty and no reports are returned.
                var ids = new HashSet<long>(em.Query<Profile>().Where(r => Eq(r["name"], p[1])).Select(r => r.Long("id")));
                return em.Query<ReportEntity>().Where(r => r["reportedId"] != null && ids.Contains(r.Long("reportedId"))).OrderBy("ts").GetResultList();
            });
            NamedQueries.Register("ReportEntity.findReports", (em, p) => em.Query<ReportEntity>().OrderBy("ts").GetResultList());
        }

        public static List<ReportEntity> FindReportsOn(string reportedName)
        {
            return dao.FindByNamedQuery("ReportEntity.findReportsOn", reportedName);
        }

        public static List<ReportEntity> FindAll()
        {
            return dao.FindByNamedQuery("ReportEntity.findReports");
        }

        public static void Create(Profile reporter, Profile reported, string reason)
        {
            // Saves immediately; no report object is returned to the caller.
            new ReportEntity(reporter, reported, reason).Save();
        }

        public ReportEntity()
        {
        }

        /// <summary>
        /// Both profiles must be non-null; only their ids are stored.
        /// </summary>
        public ReportEntity(Profile reporter, Profile reported, string reason)
        {
            this.reporterId = reporter.Id();
            this.reportedId = reported.Id();
            this.reason = reason;
        }

        public override long? Id()
        {
            return id;
        }

        public void Save()
        {
            dao.Save(this);
        }
        public string Reason()
        {
            return reason;
        }

        public static bool MayMakeReports(Profile profile)
        {
            long since = java.lang.JavaSystem.CurrentTimeMillis() - 60L * 60L * 1000L; // one hour only
            // Reporting is allowed only while the reporter has fewer than
            // ALLOWED_REPORTS_PER_TIMEUNIT (1) reports with ts after the cutoff. This means a
            // reporter has at most one report per hour.
            return dao.Query().Where(r => Eq(r["reporterId"], profile.Id()) && Gt(r["ts"], since)).Count() < ALLOWED_REPORTS_PER_TIMEUNIT;
        }

        public int? Reporter()
        {
            return reporterId;
        }

        public int? Reported()
        {
            return reportedId;
        }

        public Date Timestamp()
        {
            return ts;
        }
    }
}
