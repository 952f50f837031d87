using Xunit;

// The tests share the user's data folders (settings, SQLite database, Lucene index): run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
