/*
 * Defines enums for a query's result shape, its grouping dimension and the entity set its security
 * is rooted in.
 */
using Attain.Core.Contract;
using Attain.Storage.Contract;

namespace Attain.Module.AI.Core.Query;

public enum QueryShape { Scalar, Grouped, Listing }

public enum QueryDimensionKind { Time, Author, Individual, Type, Record, Status, Workspace, Org, Link, Level, Range }

public enum QuerySecurityRoot { Achievements, Individuals }
