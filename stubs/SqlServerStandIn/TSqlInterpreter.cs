// A stand-in for SQL Server, not SQL Server: runs a T-SQL script, parsed with ScriptDom, on the
// in-memory tables of a SqlServerStandInConnection. It knows CREATE TABLE, IF [NOT] EXISTS with
// BEGIN ... END and ELSE, INSERT ... VALUES, UPDATE, SELECT * or a column list FROM one table,
// DELETE with OUTPUT, the conditions = <> < > <= >= AND OR NOT IN and parentheses, @parameters and
// literals. As in SQL Server, a comparison with NULL matches nothing and text compares ignoring
// case. Anything else throws NotSupportedException naming it.
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    internal class TSqlInterpreter
    {
        private readonly DataSet database;
        private readonly DbParameterCollection parameters;

        public TSqlInterpreter(DataSet database, DbParameterCollection parameters)
        {
            this.database = database;
            this.parameters = parameters;
        }

        public List<DataTable> Results { get; } = new List<DataTable>();
        public int RecordsAffected { get; private set; }

        public void Run(string sql)
        {
            var script = new TSql160Parser(true).Parse(new StringReader(sql), out var errors);
            if (errors.Count > 0)
            {
                throw new InvalidOperationException($"Incorrect syntax at line {errors[0].Line}: {errors[0].Message}");
            }
            foreach (var batch in ((TSqlScript)script).Batches)
            {
                foreach (var statement in batch.Statements) Execute(statement);
            }
        }

        private void Execute(TSqlStatement statement)
        {
            switch (statement)
            {
                case CreateTableStatement create:
                    var table = new DataTable(create.SchemaObjectName.BaseIdentifier.Value);
                    foreach (var column in create.Definition.ColumnDefinitions)
                    {
                        // Only each column's name and type are kept; NOT NULL, keys, defaults and
                        // lengths are dropped, so nulls, duplicate keys and overlong text are
                        // accepted here, while SQL Server rejects them.
                        table.Columns.Add(column.ColumnIdentifier.Value, ClrType(column.DataType));
                    }
                    database.Tables.Add(table);
                    break;
                case IfStatement ifStatement:
                    var branch = Evaluate(ifStatement.Predicate, null) == true ? ifStatement.ThenStatement : ifStatement.ElseStatement;
                    if (branch != null) Execute(branch);
                    break;
                case BeginEndBlockStatement block:
                    foreach (var inner in block.StatementList.Statements) Execute(inner);
                    break;
                case InsertStatement insert:
                    Insert(insert.InsertSpecification);
                    break;
                case UpdateStatement update:
                    Update(update.UpdateSpecification);
                    break;
                case DeleteStatement delete:
                    Delete(delete.DeleteSpecification);
                    break;
                case SelectStatement select:
                    Results.Add(Select(select.QueryExpression));
                    break;
                default:
                    throw NotSupported(statement);
            }
        }

        private static Type ClrType(DataTypeReference dataType)
        {
            switch ((dataType as SqlDataTypeReference)?.SqlDataTypeOption)
            {
                case SqlDataTypeOption.UniqueIdentifier:
                    return typeof(Guid);
                case SqlDataTypeOption.Bit:
                    return typeof(bool);
                case SqlDataTypeOption.Int:
                    return typeof(int);
                case SqlDataTypeOption.Float:
                    return typeof(double);
                case SqlDataTypeOption.DateTime2:
                    return typeof(DateTime);
                case SqlDataTypeOption.NVarChar:
                    return typeof(string);
                default:
                    throw NotSupported(dataType);
            }
        }

        private void Insert(InsertSpecification insert)
        {
            var table = Table(insert.Target);
            var source = insert.InsertSource as ValuesInsertSource ?? throw NotSupported(insert.InsertSource);
            // Rows are added one at a time, so a failing value in a later row leaves the earlier
            // rows inserted, unlike SQL Server, where a failing statement changes nothing.
            foreach (var rowValue in source.RowValues)
            {
                var row = table.NewRow();
                // Only as many values are read as columns are named: extra values are dropped, and
                // an INSERT with no column list adds an all-null row, while SQL Server rejects a
                // count mismatch and fills the columns in table order when none are named.
                for (int i = 0; i < insert.Columns.Count; i++)
                {
                    Set(row, ColumnName(insert.Columns[i]), Value(rowValue.ColumnValues[i], null));
                }
                table.Rows.Add(row);
                RecordsAffected++;
            }
        }

        private void Update(UpdateSpecification update)
        {
            var table = Table(update.Target);
            foreach (var row in Rows(table, update.WhereClause))
            {
                // Every new value is read from the row as it was before this update.
                var values = update.SetClauses
                    .Select(x => x as AssignmentSetClause ?? throw NotSupported(x))
                    .Select(x => (Column: ColumnName(x.Column), Value: Value(x.NewValue, row)))
                    .ToList();
                // Rows change one at a time, so a conversion failure on a later row leaves earlier
                // rows updated, unlike SQL Server, which rolls back the whole statement.
                foreach (var (column, value) in values) Set(row, column, value);
                RecordsAffected++;
            }
        }

        private void Delete(DeleteSpecification delete)
        {
            var table = Table(delete.Target);
            var rows = Rows(table, delete.WhereClause);
            if (delete.OutputClause != null)
            {
                Results.Add(Project(table, rows, delete.OutputClause.SelectColumns));
            }
            foreach (var row in rows) table.Rows.Remove(row);
            RecordsAffected += rows.Count;
        }

        private DataTable Select(QueryExpression query)
        {
            if (query is not QuerySpecification { FromClause.TableReferences.Count: 1, TopRowFilter: null, OrderByClause: null, GroupByClause: null, HavingClause: null } select
                || select.UniqueRowFilter == UniqueRowFilter.Distinct)
            {
                throw NotSupported(query);
            }
            var table = Table(select.FromClause.TableReferences[0]);
            return Project(table, Rows(table, select.WhereClause), select.SelectElements);
        }

        private static DataTable Project(DataTable table, List<DataRow> rows, IList<SelectElement> elements)
        {
            var result = new DataTable(table.TableName);
            var sources = new List<DataColumn>();
            foreach (var element in elements)
            {
                if (element is SelectStarExpression)
                {
                    foreach (DataColumn column in table.Columns)
                    {
                        sources.Add(column);
                        result.Columns.Add(column.ColumnName, column.DataType);
                    }
                }
                else if (element is SelectScalarExpression { Expression: ColumnReferenceExpression reference } scalar)
                {
                    var column = Column(table, ColumnName(reference));
                    sources.Add(column);
                    // A column selected twice, or two columns under one alias, throw
                    // DuplicateNameException here, while SQL Server returns both columns.
                    result.Columns.Add(scalar.ColumnName?.Value ?? column.ColumnName, column.DataType);
                }
                else
                {
                    throw NotSupported(element);
                }
            }
            foreach (var row in rows)
            {
                result.Rows.Add(sources.Select(x => row[x]).ToArray());
            }
            return result;
        }

        private DataTable Table(TableReference reference)
        {
            // Only the last part of the name is used, so dbo.X and any other schema's X are the
            // same table here, while SQL Server keeps a separate table per schema.
            var name = (reference as NamedTableReference ?? throw NotSupported(reference)).SchemaObject.BaseIdentifier.Value;
            return database.Tables[name] ?? throw new InvalidOperationException($"Invalid object name '{name}'.");
        }

        private static DataColumn Column(DataTable table, string name)
        {
            return table.Columns[name] ?? throw new InvalidOperationException($"Invalid column name '{name}'.");
        }

        private static string ColumnName(ColumnReferenceExpression column)
        {
            return column.MultiPartIdentifier.Identifiers.Last().Value;
        }

        private List<DataRow> Rows(DataTable table, WhereClause? where)
        {
            return table.Rows.Cast<DataRow>().Where(row => where == null || Evaluate(where.SearchCondition, row) == true).ToList();
        }

        private static void Set(DataRow row, string column, object? value)
        {
            var dataColumn = Column(row.Table, column);
            row[dataColumn] = value == null ? DBNull.Value : Coerce(value, dataColumn.DataType);
        }

        /// <summary>
        /// True, false, or null for unknown: C#'s bool? operators &amp;, | and ! follow SQL's
        /// three-valued logic.
        /// </summary>
        private bool? Evaluate(BooleanExpression expression, DataRow? row)
        {
            switch (expression)
            {
                case BooleanParenthesisExpression parenthesis:
                    return Evaluate(parenthesis.Expression, row);
                case BooleanNotExpression not:
                    return !Evaluate(not.Expression, row);
                case BooleanBinaryExpression binary:
                    var first = Evaluate(binary.FirstExpression, row);
                    var second = Evaluate(binary.SecondExpression, row);
                    return binary.BinaryExpressionType == BooleanBinaryExpressionType.And ? first & second : first | second;
                case BooleanComparisonExpression comparison:
                    return Compare(Value(comparison.FirstExpression, row), Value(comparison.SecondExpression, row), comparison.ComparisonType);
                case InPredicate inPredicate when inPredicate.Subquery == null:
                    var value = Value(inPredicate.Expression, row);
                    bool? found = false;
                    foreach (var item in inPredicate.Values)
                    {
                        found |= Compare(value, Value(item, row), BooleanComparisonType.Equals);
                    }
                    return inPredicate.NotDefined ? !found : found;
                case ExistsPredicate exists:
                    return Select(exists.Subquery.QueryExpression).Rows.Count > 0;
                default:
                    throw NotSupported(expression);
            }
        }

        private static bool? Compare(object? first, object? second, BooleanComparisonType type)
        {
            if (first == null || second == null) return null;
            int order = Order(first, second);
            switch (type)
            {
                case BooleanComparisonType.Equals:
                    return order == 0;
                case BooleanComparisonType.NotEqualToBrackets:
                case BooleanComparisonType.NotEqualToExclamation:
                    return order != 0;
                case BooleanComparisonType.LessThan:
                    return order < 0;
                case BooleanComparisonType.GreaterThan:
                    return order > 0;
                case BooleanComparisonType.LessThanOrEqualTo:
                    return order <= 0;
                case BooleanComparisonType.GreaterThanOrEqualTo:
                    return order >= 0;
                default:
                    throw new NotSupportedException($"The SQL Server stand-in does not support the comparison {type}.");
            }
        }

        private static int Order(object first, object second)
        {
            if (first is string firstText && second is string secondText)
            {
                // Ordinal, ignoring case only: 'a' and 'a ' differ here, while SQL Server pads
                // with spaces and finds them equal, and the order follows character codes rather
                // than a collation.
                return string.Compare(firstText, secondText, StringComparison.OrdinalIgnoreCase);
            }
            // As in SQL Server, text is converted to the type of the other side.
            if (first is string) first = Coerce(first, second.GetType());
            else if (second is string) second = Coerce(second, first.GetType());
            if (IsNumber(first) && IsNumber(second))
            {
                return Convert.ToDouble(first, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(second, CultureInfo.InvariantCulture));
            }
            // Guids order by Guid.CompareTo here, not the way SQL Server orders uniqueidentifier,
            // which compares the last six bytes first; equality agrees.
            return Comparer.Default.Compare(first, second);
        }

        private static bool IsNumber(object value)
        {
            return value is bool or int or long or double or decimal;
        }

        private static object Coerce(object value, Type type)
        {
            if (type.IsInstanceOfType(value)) return value;
            if (type == typeof(Guid)) return Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture)!);
            if (type == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture)!;
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private object? Value(ScalarExpression expression, DataRow? row)
        {
            switch (expression)
            {
                case VariableReference variable:
                    int index = parameters.IndexOf(variable.Name);
                    if (index < 0) throw new InvalidOperationException($"Must declare the scalar variable \"{variable.Name}\".");
                    var parameter = parameters[index].Value;
                    return parameter is DBNull ? null : parameter;
                case ColumnReferenceExpression column when row != null:
                    var value = row[Column(row.Table, ColumnName(column))];
                    return value is DBNull ? null : value;
                case NullLiteral:
                    return null;
                case IntegerLiteral integer:
                    return long.Parse(integer.Value, CultureInfo.InvariantCulture);
                case NumericLiteral numeric:
                    return decimal.Parse(numeric.Value, CultureInfo.InvariantCulture);
                case RealLiteral real:
                    return double.Parse(real.Value, CultureInfo.InvariantCulture);
                case StringLiteral text:
                    return text.Value;
                default:
                    throw NotSupported(expression);
            }
        }

        private static NotSupportedException NotSupported(TSqlFragment fragment)
        {
            return new NotSupportedException($"The SQL Server stand-in does not support {fragment.GetType().Name}.");
        }
    }
}
