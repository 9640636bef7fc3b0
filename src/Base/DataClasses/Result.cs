using System;
using System.Collections.Generic;
using System.Data;

namespace Syncfusion.Server.Base.DataClasses
{
    /// <summary>
    /// Outcome of a library call: a status, a value or rows, and the error on failure.
    /// </summary>
    public class Result
    {
        public bool Status { get; set; }

        public object ReturnValue { get; set; }

        public Exception Exception { get; set; }

        public DataTable DataTable { get; set; }
    }

    /// <summary>
    /// One page of items, with the number of items before paging.
    /// </summary>
    public class EntityData<T>
    {
        public IEnumerable<T> Result { get; set; } = new List<T>();

        public int Count { get; set; }
    }

    /// <summary>
    /// JSON reply of the grid and tenant actions.
    /// </summary>
    public class DataResponse
    {
        public bool Success { get; set; }

        public object Value { get; set; }

        public int PublicCount { get; set; }
    }

    public class ApiResponse
    {
        public bool ApiStatus { get; set; }
    }

    /// <summary>
    /// One sort of a grid: the column name and "ascending" or "descending".
    /// </summary>
    public class SortMethod
    {
        public string Name { get; set; }

        public string Direction { get; set; }
    }

    /// <summary>
    /// One filter of a grid: the column, the comparison (e.g. "equal") and the value.
    /// </summary>
    public class FilterMethod
    {
        public string PropertyName { get; set; }

        public string FilterType { get; set; }

        public string FilterKey { get; set; }
    }
}
