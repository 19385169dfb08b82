// Stand-in for EntityFramework6.Npgsql, which is not served here: an EF6 provider that writes
// PostgreSQL for the command trees this site makes (scan, filter, project, limit, the group-by of
// Count, comparisons, and/or/not, is-null; insert returning generated keys, update, delete) and
// runs it through Npgsql. Every value goes as a parameter.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Linq;
using System.Xml;

namespace Npgsql
{
    public class NpgsqlServices : DbProviderServices
    {
        public static readonly NpgsqlServices Instance = new NpgsqlServices();

        private static readonly Dictionary<PrimitiveTypeKind, DbType> DbTypes = new Dictionary<PrimitiveTypeKind, DbType>
        {
            { PrimitiveTypeKind.Guid, DbType.Guid },
            { PrimitiveTypeKind.Int32, DbType.Int32 },
            { PrimitiveTypeKind.String, DbType.String },
        };

        /// <summary>
        /// The token is fixed here, whereas Npgsql's provider returns the server version read from
        /// the connection.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return "PostgreSQL";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new NpgsqlProviderManifest();
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new NpgsqlCommand();
            foreach (var parameter in commandTree.Parameters)
            {
                command.Parameters.Add(Parameter(parameter.Key, parameter.Value, null));
            }
            command.CommandText = new SqlWriter(command).Write(commandTree);
            return CreateCommandDefinition(command);
        }

        // Typed, so that a null value still has a PostgreSQL type.
        internal static NpgsqlParameter Parameter(string name, TypeUsage type, object value)
        {
            var parameter = new NpgsqlParameter(name, value ?? DBNull.Value);
            DbType dbType;
            // Kinds other than these three leave DbType unset, unlike Npgsql, which maps every
            // primitive kind.
            if (DbTypes.TryGetValue(((PrimitiveType)type.EdmType).PrimitiveTypeKind, out dbType))
            {
                parameter.DbType = dbType;
            }
            return parameter;
        }
    }

    internal class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        /// <summary>
        /// Only uuid, integer and text are declared, so GetStoreType throws for any other kind,
        /// such as Boolean, DateTime or Decimal, all of which Npgsql's manifest maps.
        /// </summary>
        private const string Xml = "<ProviderManifest Namespace=\"PostgreSQL\" xmlns=\"http://schemas.microsoft.com/ado/2006/04/edm/providermanifest\"><Types>"
            + "<Type Name=\"uuid\" PrimitiveTypeKind=\"Guid\"/><Type Name=\"integer\" PrimitiveTypeKind=\"Int32\"/><Type Name=\"text\" PrimitiveTypeKind=\"String\"><FacetDescriptions>"
            + "<MaxLength DefaultValue=\"1073741823\" Constant=\"true\"/><Unicode DefaultValue=\"true\" Constant=\"true\"/><FixedLength DefaultValue=\"false\" Constant=\"true\"/>"
            + "</FacetDescriptions></Type>"
            + "</Types></ProviderManifest>";

        public NpgsqlProviderManifest()
            : base(XmlReader.Create(new StringReader(Xml)))
        {
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            return TypeUsage.CreateDefaultTypeUsage(PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind));
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            return TypeUsage.CreateDefaultTypeUsage(GetStoreTypes().Single(t => t.PrimitiveTypeKind == kind));
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            // Npgsql's manifest answers these requests with its store schema definition and
            // mapping; here every request throws.
            throw new NotSupportedException(informationType);
        }
    }

    internal class SqlWriter
    {
        private static readonly Dictionary<DbExpressionKind, string> Comparisons = new Dictionary<DbExpressionKind, string>
        {
            { DbExpressionKind.Equals, " = " },
            { DbExpressionKind.NotEquals, " <> " },
            { DbExpressionKind.LessThan, " < " },
            { DbExpressionKind.LessThanOrEquals, " <= " },
            { DbExpressionKind.GreaterThan, " > " },
            { DbExpressionKind.GreaterThanOrEquals, " >= " },
        };

        private readonly NpgsqlCommand _command;

        public SqlWriter(NpgsqlCommand command)
        {
            _command = command;
        }

        public string Write(DbCommandTree tree)
        {
            switch (tree)
            {
                case DbQueryCommandTree query:
                    return Sql(query.Query);
                case DbInsertCommandTree insert:
                    var setClauses = insert.SetClauses.Cast<DbSetClause>().ToList();
                    return "INSERT INTO " + From(insert.Target) + " (" + string.Join(", ", setClauses.Select(c => Column(c.Property)))
                        + ") VALUES (" + string.Join(", ", setClauses.Select(c => Sql(c.Value))) + ")" + Returning(insert.Returning);
                case DbUpdateCommandTree update:
                    return "UPDATE " + From(update.Target) + " SET " + string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(c => Column(c.Property) + " = " + Sql(c.Value)))
                        + " WHERE " + Sql(update.Predicate) + Returning(update.Returning);
                case DbDeleteCommandTree delete:
                    return "DELETE FROM " + From(delete.Target) + " WHERE " + Sql(delete.Predicate);
            }
            throw new NotSupportedException(tree.CommandTreeKind.ToString());
        }

        /// <summary>
        /// Sort, skip, join, cast, case, like and function-call expressions reach
        /// NotSupportedException here, while Npgsql translates them, so OrderBy, Skip or string
        /// methods in a query throw.
        /// </summary>
        private string Sql(DbExpression expression)
        {
            switch (expression)
            {
                case DbScanExpression scan:
                    return "SELECT * FROM " + Table(scan);
                case DbFilterExpression filter:
                    return "SELECT * FROM " + From(filter.Input) + " WHERE " + Sql(filter.Predicate);
                case DbProjectExpression project:
                    return "SELECT " + Columns(project.Projection) + " FROM " + From(project.Input);
                case DbLimitExpression limit:
                    return "SELECT * FROM " + From(limit.Argument, "Limit") + " LIMIT " + Sql(limit.Limit);
                case DbGroupByExpression groupBy:
                    return GroupBy(groupBy);
                case DbComparisonExpression comparison:
                    return "(" + Sql(comparison.Left) + Comparisons[comparison.ExpressionKind] + Sql(comparison.Right) + ")";
                case DbAndExpression and:
                    return "(" + Sql(and.Left) + " AND " + Sql(and.Right) + ")";
                case DbOrExpression or:
                    return "(" + Sql(or.Left) + " OR " + Sql(or.Right) + ")";
                case DbNotExpression not:
                    return "(NOT " + Sql(not.Argument) + ")";
                case DbIsNullExpression isNull:
                    return "(" + Sql(isNull.Argument) + " IS NULL)";
                case DbPropertyExpression property:
                    return Sql(property.Instance) + "." + Quote(property.Property.Name);
                case DbVariableReferenceExpression variable:
                    return Quote(variable.VariableName);
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbConstantExpression constant:
                    var name = "c" + _command.Parameters.Count;
                    _command.Parameters.Add(NpgsqlServices.Parameter(name, constant.ResultType, constant.Value));
                    return "@" + name;
                case DbNullExpression _:
                    return "NULL";
            }
            throw new NotSupportedException(expression.ExpressionKind.ToString());
        }

        // Only the group-by without keys that Count makes.
        private string GroupBy(DbGroupByExpression groupBy)
        {
            var aggregates = groupBy.Aggregates.Cast<DbFunctionAggregate>().ToList();
            if (groupBy.Keys.Count > 0 || aggregates.Any(a => a.Function.Name != "Count"))
            {
                throw new NotSupportedException("GroupBy");
            }
            var names = ((RowType)((CollectionType)groupBy.ResultType.EdmType).TypeUsage.EdmType).Properties;
            var columns = aggregates.Select((a, i) => "CAST(COUNT(" + string.Join(", ", a.Arguments.Select(Sql)) + ") AS integer) AS " + Quote(names[i].Name));
            return "SELECT " + string.Join(", ", columns) + " FROM " + From(groupBy.Input.Expression, groupBy.Input.VariableName);
        }

        private string Columns(DbExpression projection)
        {
            var row = (DbNewInstanceExpression)projection;
            var names = ((RowType)row.ResultType.EdmType).Properties;
            return string.Join(", ", row.Arguments.Select((a, i) => Sql(a) + " AS " + Quote(names[i].Name)));
        }

        private string Returning(DbExpression returning)
        {
            return returning == null ? "" : " RETURNING " + Columns(returning);
        }

        private string From(DbExpressionBinding binding)
        {
            return From(binding.Expression, binding.VariableName);
        }

        private string From(DbExpression relation, string alias)
        {
            var scan = relation as DbScanExpression;
            return (scan != null ? Table(scan) : "(" + Sql(relation) + ")") + " AS " + Quote(alias);
        }

        private static string Table(DbScanExpression scan)
        {
            return Quote(scan.Target.Schema) + "." + Quote(scan.Target.Table ?? scan.Target.Name);
        }

        private static string Column(DbExpression property)
        {
            return Quote(((DbPropertyExpression)property).Property.Name);
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
