// Stand-in for an Entity Framework 6 provider for PostgreSQL, which no registry here serves: it turns the
// command trees of the store's queries, inserts, updates and deletes into PostgreSQL SQL and runs them through Npgsql.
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

        /// <summary>
        /// The token is always "15" and the connection is never read, whereas Npgsql's EF6 provider
        /// takes the token from the server version of the connection.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection) => "15";

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => new NpgsqlManifest();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new NpgsqlCommand();
            command.CommandText = new SqlBuilder(command).Statement(commandTree);
            foreach (var parameter in commandTree.Parameters)
                command.Parameters.Add(new NpgsqlParameter(parameter.Key, DbTypeOf(parameter.Value)));
            return CreateCommandDefinition(command);
        }

        internal static DbType DbTypeOf(TypeUsage type) =>
            (DbType)Enum.Parse(typeof(DbType), ((PrimitiveType)type.EdmType).PrimitiveTypeKind.ToString());
    }

    class NpgsqlManifest : DbXmlEnabledProviderManifest
    {
        /// <summary>
        /// Only int4, float8 and text are known, so GetStoreType throws KeyNotFoundException for
        /// any other property type; Npgsql's own manifest also maps bool, int8, numeric, timestamp
        /// and more.
        /// </summary>
        static readonly Dictionary<PrimitiveTypeKind, string> StoreTypes = new Dictionary<PrimitiveTypeKind, string>
        {
            { PrimitiveTypeKind.Int32, "int4" }, { PrimitiveTypeKind.Double, "float8" }, { PrimitiveTypeKind.String, "text" }
        };

        const string TextFacets = "<FacetDescriptions><MaxLength Minimum=\"1\" Maximum=\"1073741823\" DefaultValue=\"1073741823\" Constant=\"false\" />"
            + "<Unicode DefaultValue=\"true\" Constant=\"true\" /><FixedLength DefaultValue=\"false\" Constant=\"true\" /></FacetDescriptions>";

        public NpgsqlManifest() : base(XmlReader.Create(new StringReader(
            "<ProviderManifest Namespace=\"Npgsql\" xmlns=\"http://schemas.microsoft.com/ado/2006/04/edm/providermanifest\"><Types>"
            + string.Concat(StoreTypes.Select(t => $"<Type Name=\"{t.Value}\" PrimitiveTypeKind=\"{t.Key}\">{(t.Key == PrimitiveTypeKind.String ? TextFacets : "")}</Type>"))
            + "</Types></ProviderManifest>"))) { }

        public override TypeUsage GetEdmType(TypeUsage storeType) =>
            TypeUsage.CreateDefaultTypeUsage(PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind));

        public override TypeUsage GetStoreType(TypeUsage edmType) =>
            TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType[StoreTypes[((PrimitiveType)edmType.EdmType).PrimitiveTypeKind]]);

        /// <summary>
        /// Every request for store schema information throws here, while Npgsql's manifest returns
        /// its schema definition and mapping documents.
        /// </summary>
        protected override XmlReader GetDbInformation(string informationType) => throw new NotSupportedException(informationType);
    }

    // Each relational expression becomes a whole SELECT, nested in the one that reads it under its variable's name.
    class SqlBuilder
    {
        static readonly Dictionary<DbExpressionKind, string> Comparisons = new Dictionary<DbExpressionKind, string>
        {
            { DbExpressionKind.Equals, "=" }, { DbExpressionKind.NotEquals, "<>" }, { DbExpressionKind.GreaterThan, ">" },
            { DbExpressionKind.GreaterThanOrEquals, ">=" }, { DbExpressionKind.LessThan, "<" }, { DbExpressionKind.LessThanOrEquals, "<=" }
        };

        readonly NpgsqlCommand command;

        public SqlBuilder(NpgsqlCommand command) { this.command = command; }

        public string Statement(DbCommandTree tree)
        {
            switch (tree)
            {
                case DbQueryCommandTree query:
                    return Sql(query.Query);
                case DbInsertCommandTree insert:
                    var values = insert.SetClauses.Cast<DbSetClause>().ToList();
                    return $"INSERT INTO {Target(insert.Target)} ({string.Join(", ", values.Select(v => Column(v.Property)))}) "
                        + $"VALUES ({string.Join(", ", values.Select(v => Sql(v.Value)))}){Returning(insert.Returning)}";
                case DbUpdateCommandTree update:
                    return $"UPDATE {Target(update.Target)} SET "
                        + string.Join(", ", update.SetClauses.Cast<DbSetClause>().Select(v => Column(v.Property) + " = " + Sql(v.Value)))
                        + $" WHERE {Sql(update.Predicate)}{Returning(update.Returning)}";
                case DbDeleteCommandTree delete:
                    return $"DELETE FROM {Target(delete.Target)} WHERE {Sql(delete.Predicate)}";
            }
            throw new NotSupportedException(tree.GetType().Name);
        }

        static string Quote(string name) => "\"" + name + "\"";

        static string Table(DbExpression scan) => Quote(((DbScanExpression)scan).Target.Table);

        static string Target(DbExpressionBinding target) => Table(target.Expression) + " AS " + Quote(target.VariableName);

        static string Column(DbExpression property) => Quote(((DbPropertyExpression)property).Property.Name);

        string Returning(DbExpression returning) => returning == null ? "" : " RETURNING " + Columns(returning);

        string Columns(DbExpression row) =>
            string.Join(", ", ((DbNewInstanceExpression)row).Arguments.Select((value, i) =>
                Sql(value) + " AS " + Quote(((RowType)row.ResultType.EdmType).Properties[i].Name)));

        string From(DbExpression input, string variable) =>
            (input is DbScanExpression ? Table(input) : "(" + Sql(input) + ")") + " AS " + Quote(variable);

        string Parameter(object value)
        {
            var name = "c" + command.Parameters.Count;
            command.Parameters.Add(new NpgsqlParameter(name, value));
            return "@" + name;
        }

        string List(IEnumerable<DbExpression> expressions) => string.Join(", ", expressions.Select(Sql));

        string Sql(DbExpression e)
        {
            switch (e)
            {
                case DbFilterExpression filter:
                    return $"SELECT * FROM {From(filter.Input.Expression, filter.Input.VariableName)} WHERE {Sql(filter.Predicate)}";
                case DbProjectExpression project:
                    return $"SELECT {Columns(project.Projection)} FROM {From(project.Input.Expression, project.Input.VariableName)}";
                case DbSortExpression sort:
                    return $"SELECT * FROM {From(sort.Input.Expression, sort.Input.VariableName)} ORDER BY "
                        + string.Join(", ", sort.SortOrder.Select(k => Sql(k.Expression) + (k.Ascending ? " ASC" : " DESC")));
                case DbLimitExpression limit:
                    return (limit.Argument is DbSortExpression ? Sql(limit.Argument) : $"SELECT * FROM ({Sql(limit.Argument)}) AS \"Limit\"")
                        + " LIMIT " + Sql(limit.Limit);
                case DbGroupByExpression group:
                    var columns = ((RowType)((CollectionType)group.ResultType.EdmType).TypeUsage.EdmType).Properties;
                    var keys = group.Keys.Select(Sql).ToList();
                    return "SELECT " + string.Join(", ", keys.Concat(group.Aggregates.Select(Aggregate)).Select((c, i) => c + " AS " + Quote(columns[i].Name)))
                        + " FROM " + From(group.Input.Expression, group.Input.VariableName) + (keys.Any() ? " GROUP BY " + string.Join(", ", keys) : "");
                case DbPropertyExpression property when property.Instance is DbVariableReferenceExpression variable:
                    return Quote(variable.VariableName) + "." + Quote(property.Property.Name);
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbConstantExpression constant:
                    return Parameter(constant.Value);
                case DbNullExpression _:
                    return "NULL";
                case DbComparisonExpression compare:
                    return $"({Sql(compare.Left)} {Comparisons[compare.ExpressionKind]} {Sql(compare.Right)})";
                case DbAndExpression and:
                    return $"({Sql(and.Left)} AND {Sql(and.Right)})";
                case DbOrExpression or:
                    return $"({Sql(or.Left)} OR {Sql(or.Right)})";
                case DbNotExpression not:
                    return $"(NOT {Sql(not.Argument)})";
                case DbIsNullExpression isNull:
                    return $"({Sql(isNull.Argument)} IS NULL)";
                case DbFunctionExpression function when function.Function.Name == "IndexOf":
                    return $"STRPOS({Sql(function.Arguments[1])}, {Sql(function.Arguments[0])})";
                case DbFunctionExpression function:
                    return function.Function.Name.ToUpperInvariant() + "(" + List(function.Arguments) + ")";
            }
            // Expression kinds not matched above throw NotSupportedException; Npgsql's own SQL
            // generator also translates joins, casts, arithmetic and many other kinds.
            throw new NotSupportedException(e.ExpressionKind.ToString());
        }

        string Aggregate(DbAggregate aggregate) =>
            $"CAST({((DbFunctionAggregate)aggregate).Function.Name.ToUpperInvariant()}({List(aggregate.Arguments)}) AS int4)";
    }
}
