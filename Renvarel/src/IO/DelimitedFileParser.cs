using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Renvarel.IO
{
    /// <summary>
    /// Information regarding global column information exclusive to reading delimited files.
    /// <para>Due to the pattern set, this will work for any column index and speed up the parse itself.</para>
    /// </summary>
    internal struct DelimitedColumnInfo
    {
        /// <summary>
        /// The property that receives the column. A null pattern means the raw cell text is
        /// converted.
        /// </summary>
        public readonly PropertyInfo PropertyInfo;
        public readonly Regex PatternRegex;

        internal DelimitedColumnInfo(PropertyInfo propertyInfo, Regex patternRegex = null)
        {
            PropertyInfo = propertyInfo;
            PatternRegex = patternRegex;
        }
    }

    /// <summary>
    /// Parser for reading any sort of delimited file (as opposed to fixed-width) into an IEnumerable<T> generic object
    /// </summary>
    public sealed class DelimitedFileParser : IDisposable
    {
        /// <summary>
        /// Maps a column index to its target property. It is rebuilt on every header parse, so a
        /// single parser instance should not run two parses at once.
        /// </summary>
        private readonly Dictionary<int, DelimitedColumnInfo> _headerMap = new Dictionary<int, DelimitedColumnInfo>();
        /// <summary>
        /// The reader from the latest parse call. It is disposed when parsing finishes or when
        /// Dispose is called.
        /// </summary>
        private TextReader _dataStream;
        private bool _disposedValue;

        /// <summary>
        /// Delimiter to separate lines - defaults to comma
        /// </summary>
        public char Delimiter { get; set; }

        /// <summary>
        /// Class constructor to instantiate a parser
        /// </summary>
        /// <param name="delimiter"></param>
        public DelimitedFileParser(char delimiter = ',')
        {
            Delimiter = delimiter;
        }

        /// <summary>
        /// Parses a delimited file type based on a <see cref="FieldAttribute"/> to use for mapping and lazy-loads the data into an <see cref="IEnumerable{T}"/>.
        /// </summary>
        /// <typeparam name="T">Generic type to create for every line/row within a file path</typeparam>
        /// <param name="filePath">Path to the file to open</param>
        /// <param name="settings"><see cref="DelimitedFileSettings"/> for file parsing options</param>
        /// <returns>each row as a typed <see cref="T"/> object of <see cref="IEnumerable"/></returns>
        public IEnumerable<T> Parse<T>(string filePath, DelimitedFileSettings settings = null)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException(filePath);
            }

            // The reader opened here belongs to the parser and is closed when enumeration finishes
            // or on Dispose, even when enumeration never starts.
            _dataStream = new StreamReader(filePath);
            return Parse<T>(_dataStream, settings);
        }

        /// <summary>
        /// Parses a delimited file type based on a <see cref="FieldAttribute"/> to use for mapping and lazy-loads the data into an <see cref="IEnumerable{T}"/>.
        /// </summary>
        /// <typeparam name="T">Generic type to create for every line/row within a file path</typeparam>
        /// <param name="dataStream">Path to the file to open</param>
        /// <param name="settings"><see cref="DelimitedFileSettings"/> for file parsing options</param>
        /// <returns>each row as a typed <see cref="T"/> object of <see cref="IEnumerable{T}"/></returns>
        public IEnumerable<T> Parse<T>(Stream dataStream, DelimitedFileSettings settings = null)
        {
            return Parse<T>(new StreamReader(dataStream), settings);
        }

        /// <summary>
        /// Parses a delimited file type based on a FieldAttribute to use for mapping and lazy-loads the data into an IEnumerable<T>
        /// </summary>
        /// <typeparam name="T">Generic type to create for every line/row within a file</typeparam>
        /// <param name="textReader"><see cref="TextReader"/> containing the delimited data to be parsed</param>
        /// <param name="settings"><see cref="DelimitedFileSettings"/> for file parsing options</param>
        /// <returns>each row as a typed <see cref="T"/> object of <see cref="IEnumerable{T}"/></returns>
        public IEnumerable<T> Parse<T>(TextReader textReader, DelimitedFileSettings settings = null)
        {
            // Parse is an iterator, so these checks and all reading run only when enumeration
            // starts, not when Parse is called.
            ThrowIfInvalidTextReader(textReader);
            ThrowIfInvalidGenericParameter<T>();

            var type = typeof(T);
            var isString = type == typeof(string);
            var locateHeader = true;
            var delimiter = Delimiter;
            var lineNumber = 0;
            // Line numbers start at 0 and count every line read, blank ones included.
            var dataStartLine = settings?.DataStartRow ?? 0;
            var headerLength = 0;

            // AlternateHeaders replace the header row, so the first non-blank line is treated as
            // data rather than as a header.
            if (settings?.AlternateHeaders != null)
            {
                headerLength = GenerateHeaderMap<T>(settings.AlternateHeaders, type);
                locateHeader = false;
            }

            do
            {
                var line = textReader.ReadLine();

                // A blank line is never data, but it still advances lineNumber.
                if (string.IsNullOrWhiteSpace(line))
                {
                    // If we don't had specific header row (or it has been found) and there's an empty line just move on
                    if (locateHeader)
                    {
                        // Expected to find a header here.  Try next line in case we jack'd up
                        if (settings?.AlternateHeaderRow == lineNumber)
                        {
                            throw new DataMisalignedException($"Specified header line number {settings.AlternateHeaderRow} is blank");
                        }
                    }
                }
                else if (locateHeader)
                {
                    // We have a specific header row - parse it and continue on if this is the row.
                    if (settings?.AlternateHeaderRow > 0)
                    {
                        // Non-blank lines before AlternateHeaderRow are skipped while the header
                        // is still being searched for. A row of 0 is handled by the else branch.
                        if (settings.AlternateHeaderRow == lineNumber)
                        {
                            headerLength = GenerateHeaderMap<T>(line.Split(delimiter), type);
                            locateHeader = false;
                        }
                    }
                    else
                    {
                        // No alternate header so just grab the first line we find
                        headerLength = GenerateHeaderMap<T>(line.Split(delimiter), type);
                        locateHeader = false;
                    }

                    // Just found a header - don't parse it AND continue onto the next line no matter what
                }
                else if (lineNumber >= dataStartLine)
                {
                    // At this point, we should be in alignment with alternate header line number and/or data start line and should be ready to pull data.
                    var values = line.Split(delimiter);

                    // A row with a different column count is still parsed unless the setting says
                    // to skip it. Columns the row lacks leave their properties unset.
                    if (values.Length != headerLength)
                    {
                        if (settings?.IgnoreRowsWithInvalidLength ?? false)
                        {
                            continue;
                        }
                    }

                    yield return CreateAndSetProperties<T>(values, type, isString, settings?.ThrowErrorOnEmptyColumn ?? false);
                }

                lineNumber++;
            } while (textReader.Peek() != -1); // only scan while there are rows to be processed - don't forget to dispose!

            // The reader is disposed only when enumeration reaches the end. Stopping early leaves
            // it open until Dispose.
            _dataStream.Dispose();
        }

        /// <summary>
        /// Greedy version of <see cref="Parse{T}(string, DelimitedFileSettings)"/>
        /// </summary>
        /// <typeparam name="T">Generic type to create for every line/row within a file path</typeparam>
        /// <param name="filePath">Path to the file to open</param>
        /// <param name="settings"><see cref="DelimitedFileSettings"/> for file parsing options</param>
        /// <returns>each row as a typed <see cref="T"/> object as <see cref="List{T}"/></returns>
        public List<T> ParseAll<T>(string filePath, DelimitedFileSettings settings = null)
        {
            // Reads the lazy Parse to the end, so the whole file is read and closed before this
            // returns, also when a row fails to convert.
            try
            {
                return new List<T>(Parse<T>(filePath, settings));
            }
            finally
            {
                _dataStream?.Dispose();
            }
        }

        /// <summary>
        /// Greedy version of <see cref="Parse{T}(Stream, DelimitedFileSettings)"/>
        /// </summary>
        /// <typeparam name="T">Generic type to create for every line/row within a file path</typeparam>
        /// <param name="dataStream">Path to the file to open</param>
        /// <param name="settings"><see cref="DelimitedFileSettings"/> for file parsing options</param>
        /// <returns>each row as a typed <see cref="T"/> object as <see cref="List{T}"/></returns>
        public List<T> ParseAll<T>(Stream dataStream, DelimitedFileSettings settings = null)
        {
            return new List<T>(Parse<T>(dataStream, settings));
        }

        /// <summary>
        /// Greedy version of <see cref="Parse{T}(TextReader, DelimitedFileSettings)"/>
        /// </summary>
        /// <typeparam name="T">Generic type to create for every line/row within a file path</typeparam>
        /// <param name="textReader">Path to the file to open</param>
        /// <param name="settings"><see cref="DelimitedFileSettings"/> for file parsing options</param>
        /// <returns>each row as a typed <see cref="T"/> object as <see cref="List{T}"/></returns>
        public List<T> ParseAll<T>(TextReader textReader, DelimitedFileSettings settings = null)
        {
            return new List<T>(Parse<T>(textReader, settings));
        }

        /// <summary>
        /// Greedy and asynchronous version of <see cref="Parse{T}(string, DelimitedFileSettings)"/>
        /// </summary>
        /// <typeparam name="T">Generic type to create for every line/row within a file path</typeparam>
        /// <param name="filePath">Path to the file to open</param>
        /// <param name="settings"><see cref="DelimitedFileSettings"/> for file parsing options</param>
        /// <returns>each row as a typed <see cref="T"/> object as <see cref="List{T}"/></returns>
        public async Task<List<T>> ParseAllAsync<T>(string filePath, DelimitedFileSettings settings = null)
        {
            using (var reader = new StreamReader(filePath))
                return await ParseAllAsync<T>(reader, settings).ConfigureAwait(false);
        }

        /// <summary>
        /// Greedy and asynchronous version of <see cref="Parse{T}(Stream, DelimitedFileSettings)"/>
        /// </summary>
        /// <typeparam name="T">Generic type to create for every line/row within a file path</typeparam>
        /// <param name="dataStream">Path to the file to open</param>
        /// <param name="settings"><see cref="DelimitedFileSettings"/> for file parsing options</param>
        /// <returns>each row as a typed <see cref="T"/> object as <see cref="List{T}"/></returns>
        public async Task<List<T>> ParseAllAsync<T>(Stream dataStream, DelimitedFileSettings settings = null)
        {
            return await ParseAllAsync<T>(new StreamReader(dataStream), settings).ConfigureAwait(false);
        }

        /// <summary>
        /// Greedy and asynchronous version of <see cref="Parse{T}(TextReader, DelimitedFileSettings)"/>
        /// </summary>
        /// <typeparam name="T">Generic type to create for every line/row within a file path</typeparam>
        /// <param name="textReader">Path to the file to open</param>
        /// <param name="settings"><see cref="DelimitedFileSettings"/> for file parsing options</param>
        /// <returns>each row as a typed <see cref="T"/> object as <see cref="List{T}"/></returns>
        public async Task<List<T>> ParseAllAsync<T>(TextReader textReader, DelimitedFileSettings settings = null)
        {
            ThrowIfInvalidTextReader(textReader);
            ThrowIfInvalidGenericParameter<T>();

            var type = typeof(T);
            var isString = type == typeof(string);
            var locateHeader = true;
            var delimiter = Delimiter;
            var lineNumber = 0;
            var dataStartLine = 0;
            var headerLength = 0;
            var items = new List<T>();

            // The whole input is read into memory, then split with ReadLine as Parse does, so line
            // ends and blank lines count toward lineNumber the same way.
            var content = await textReader.ReadToEndAsync().ConfigureAwait(false);
            var lines = new List<string>();
            using (var lineReader = new StringReader(content))
            {
                string line;
                while ((line = lineReader.ReadLine()) != null)
                    lines.Add(line);
            }

            dataStartLine = settings?.DataStartRow ?? 0;

            if (settings?.AlternateHeaders != null)
            {
                headerLength = GenerateHeaderMap<T>(settings.AlternateHeaders, type);
                locateHeader = false;
            }

            foreach (var line in lines)
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    // If we don't had specific header row (or it has been found) and there's an empty line just move on
                    if (locateHeader)
                    {
                        // Expected to find a header here.  Try next line in case we jack'd up
                        if (settings?.AlternateHeaderRow == lineNumber)
                        {
                            throw new DataMisalignedException($"Specified header line number {settings.AlternateHeaderRow} is blank");
                        }
                    }
                }
                else if (locateHeader)
                {
                    // We have a specific header row - parse it and continue on if this is the row.
                    if (settings?.AlternateHeaderRow > 0)
                    {
                        if (settings.AlternateHeaderRow == lineNumber)
                        {
                            headerLength = GenerateHeaderMap<T>(line.Split(delimiter), type);
                            locateHeader = false;
                        }
                    }
                    else
                    {
                        // No alternate header so just grab the first line we find
                        headerLength = GenerateHeaderMap<T>(line.Split(delimiter), type);
                        locateHeader = false;
                    }

                    // Just found a header - don't parse it AND continue onto the next line no matter what
                }
                else if (lineNumber >= dataStartLine)
                {
                    // At this point, we should be in alignment with alternate header line number and/or data start line and should be ready to pull data.
                    var values = line.Split(delimiter);
                    if (values.Length != headerLength && (settings?.IgnoreRowsWithInvalidLength ?? false))
                    {
                        continue;
                    }

                    items.Add(CreateAndSetProperties<T>(values, type, isString, settings?.ThrowErrorOnEmptyColumn ?? false));
                }

                lineNumber++;
            }

            _dataStream.Dispose();
            return items;
        }

        private void ThrowIfInvalidTextReader(TextReader textReader)
        {
            if (textReader == null)
            {
                throw new ArgumentNullException(nameof(textReader));
            }

            // Peek returns -1 when there is nothing to read, so empty input throws instead of
            // yielding no rows.
            if (textReader.Peek() == -1)
            {
                throw new EndOfStreamException("Already at end of data");
            }

            // Keeps the reader so that it can be disposed later.
            _dataStream = textReader;
        }

        private void ThrowIfInvalidGenericParameter<T>()
        {
            var genericType = typeof(T);

            if (genericType == typeof(string))
            {
                return;
            }

            // A value type must implement IConvertible, because it is filled with
            // Convert.ChangeType from the first column.
            if (genericType.IsValueType && !typeof(IConvertible).IsAssignableFrom(genericType))
            {
                throw new NotSupportedException("Non-primitive value types are not supported byDelimitedFileParser");
            }

            // A class needs a public parameterless constructor, because each row is created with
            // Activator.CreateInstance.
            if (!genericType.IsValueType && genericType.GetConstructor(Type.EmptyTypes) == null)
            {
                throw new NotSupportedException("Generic parameter must be a primitive or be a reference type with a parameterless constructor");
            }
        }

        private T CreateAndSetProperties<T>(string[] values, Type type, bool isString, bool throwErrorOnEmptyColumn)
        {
            var item = default(T);

            if (!isString)
            {
                item = Activator.CreateInstance<T>();
            }

            var length = values.Length;
            if (length == 0)
            {
                // No columns or empty string - return default type
                return item;
            }

            if (isString)
            {
                // For string, the split row is joined back together, giving the original line, for
                // example "a,b,c".
                return (T)(object)string.Join(Delimiter.ToString(), values);
            }

            // If Generic type is a struct, there are no properties - just populate the only index value (if it exists)
            // Won't allow for populating objects with Fields - only existing (or custom attribute) properties
            if (type.IsValueType)
            {
                // A value type reads only the first column. A blank cell gives default(T), for
                // example 0 for int.
                if (!throwErrorOnEmptyColumn && string.IsNullOrWhiteSpace(values[0]))
                {
                    return default(T);
                }

                if (throwErrorOnEmptyColumn && string.IsNullOrWhiteSpace(values[0]))
                {
                    throw new InvalidDataException($"Empty column found - could not convert to type '{type.FullName}'");
                }

                return (T)Convert.ChangeType(values[0], type);
            }

            // Generic type is a class - assumed to have public properties.
            foreach (var field in _headerMap)
            {
                // Skip header mismatches
                if (field.Key >= length || field.Value.PropertyInfo == null)
                {
                    // Columns past this row's length, and indexes with no property, are skipped,
                    // so those properties keep the values the constructor gave them.
                    continue;
                }

                var value = values[field.Key];

                if (string.IsNullOrWhiteSpace(value))
                {
                    if (throwErrorOnEmptyColumn)
                    {
                        throw new InvalidDataException($"Empty column found - could not convert to type '{type.FullName}'");
                    }

                    // A blank cell sets a value-type property to its default, for example 0, and a
                    // reference-type property to null.
                    if (field.Value.PropertyInfo.PropertyType.IsValueType)
                    {
                        field.Value.PropertyInfo.SetValue(item, Activator.CreateInstance(field.Value.PropertyInfo.PropertyType));
                    }
                    else
                    {
                        field.Value.PropertyInfo.SetValue(item, null);
                    }
                }
                else
                {
                    // Since we happen to have a regex here, use it
                    if (field.Value.PatternRegex != null)
                    {
                        // Just get the first match
                        value = field.Value.PatternRegex.Match(value)?.Value;
                    }

                    // With a pattern, only the first regex match is converted. For example, \d+ on
                    // "100073HF" gives "100073". A cell with no match becomes an empty string
                    // before conversion.
                    field.Value.PropertyInfo.SetValue(item, Convert.ChangeType(value, field.Value.PropertyInfo.PropertyType));
                }
            }

            return item;
        }

        private int GenerateHeaderMap<T>(IEnumerable<string> headers, Type type)
        {
            var properties = new Dictionary<(string name, int duplicateOrder), DelimitedColumnInfo>();
            // Clearing here lets the same parser be reused for another type or another header row.
            _headerMap.Clear();

            // Attribute-bound properties
            foreach (var propertyInfo in type.GetRuntimeProperties())
            {
                var attribute = propertyInfo.GetCustomAttribute<FieldAttribute>();

                if (attribute?.ColumnNumber >= 0)
                {
                    _headerMap[attribute.ColumnNumber] = new DelimitedColumnInfo(propertyInfo, string.IsNullOrWhiteSpace(attribute.Pattern) ? null : new Regex(attribute.Pattern));
                }

                // Every property is keyed by its attribute Name, or its own name if there is none,
                // together with its DuplicateOrder. Header text must match exactly, including
                // case.
                properties[
                        (name: attribute?.Name ?? propertyInfo.Name, duplicateOrder: attribute?.DuplicateOrder ?? 0)] =
                    new DelimitedColumnInfo(propertyInfo, string.IsNullOrWhiteSpace(attribute?.Pattern) ? null : new Regex(attribute.Pattern));
            }

            // Parse preferred header/column names and map them
            // NOTE: we're explicitly starting at 0 once again because header values in all these cases are reset no matter what.
            var duplicateHeaders = new Dictionary<string, int>();
            int duplicateCount;
            var currentHeaderLength = 0;

            // For a repeated header, occurrence n (counting from 0) maps to the property with
            // DuplicateOrder n. For headers "Id,Name,Id", the "Id" at index 2 maps to
            // DuplicateOrder 1.
            foreach (var header in headers)
            {
                if (!duplicateHeaders.ContainsKey(header))
                {
                    duplicateHeaders.Add(header, 0);
                    duplicateCount = 0;
                }
                else
                {
                    duplicateCount = duplicateHeaders[header];
                }

                // A column already mapped by ColumnNumber keeps that mapping.
                if (!_headerMap.ContainsKey(currentHeaderLength)
                    && properties.TryGetValue((name: header, duplicateOrder: duplicateCount), out var value))
                {
                    _headerMap.Add(currentHeaderLength, value);
                }

                // Increment header count for duplicate headers
                duplicateHeaders[header] = ++duplicateCount;

                currentHeaderLength++;
            }

            // Counts all header cells, matched or not. Data rows are checked against this count.
            return currentHeaderLength;
        }

        private void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // The reader from the last parse is disposed only when called from Dispose.
                    _dataStream?.Dispose();
                }

                _dataStream = null;
                _headerMap.Clear();

                _disposedValue = true;
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Disposes the data stream provided to the <see cref="DelimitedFileParser"/>
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }
}
