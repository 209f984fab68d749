/*
 * Stand-in for the native SQLite.Interop library of System.Data.SQLite 1.0.115.5, whose package
 * ships none for arm64: the "_interop" and "interop_" entry points it calls, over Debian's
 * libsqlite3. System.Data.SQLite.dll.config maps the managed entry names here and to libsqlite3.
 */
#include <sqlite3.h>
#include <string.h>

/* EF6's insert SQL reads the affected row count through this function */
static void last_rows_affected(sqlite3_context *context, int argc, sqlite3_value **argv)
{
    sqlite3_result_int(context, sqlite3_changes(sqlite3_context_db_handle(context)));
}

const char *interop_libversion(void) { return sqlite3_libversion(); }
const char *interop_sourceid(void) { return sqlite3_sourceid(); }
const char *interop_compileoption_get(int n) { return sqlite3_compileoption_get(n); }
int interop_compileoption_used(const char *name) { return sqlite3_compileoption_used(name); }

int sqlite3_open_interop(const char *filename, const char *vfs, int flags, int extFuncs, sqlite3 **db)
{
    int rc = sqlite3_open_v2(filename, db, flags, vfs);
    if (rc == SQLITE_OK)
        sqlite3_create_function(*db, "last_rows_affected", 0, SQLITE_UTF8, 0, last_rows_affected, 0, 0);
    return rc;
}

int sqlite3_open16_interop(const char *filename, const char *vfs, int flags, int extFuncs, sqlite3 **db)
{
    return sqlite3_open_interop(filename, vfs, flags, extFuncs, db);
}

int sqlite3_close_interop(sqlite3 *db) { return sqlite3_close_v2(db); }
int sqlite3_finalize_interop(sqlite3_stmt *stmt) { return sqlite3_finalize(stmt); }
int sqlite3_reset_interop(sqlite3_stmt *stmt) { return sqlite3_reset(stmt); }
int sqlite3_changes_interop(sqlite3 *db) { return sqlite3_changes(db); }
int sqlite3_backup_finish_interop(sqlite3_backup *backup) { return sqlite3_backup_finish(backup); }
int sqlite3_blob_close_interop(sqlite3_blob *blob) { return sqlite3_blob_close(blob); }
int sqlite3_malloc_size_interop(void *p) { return (int)sqlite3_msize(p); }

int sqlite3_prepare_interop(sqlite3 *db, const char *sql, int nBytes, sqlite3_stmt **stmt, const char **remain, int *nRemain)
{
    int rc = sqlite3_prepare_v2(db, sql, nBytes, stmt, remain);
    *nRemain = nBytes - (int)(*remain - sql);
    return rc;
}

int sqlite3_create_function_interop(sqlite3 *db, const char *name, int nArgs, int nType, void *user,
    void (*func)(sqlite3_context *, int, sqlite3_value **), void (*step)(sqlite3_context *, int, sqlite3_value **),
    void (*final)(sqlite3_context *), int needCollSeq)
{
    return sqlite3_create_function(db, name, nArgs, nType, user, func, step, final);
}

/* Strings come back with their length in bytes */
static const char *utf8(const char *p, int *len) { *len = p ? (int)strlen(p) : 0; return p; }
static const void *utf16(const void *p, int *len)
{
    const unsigned short *s = p;
    int n = 0;
    while (s && s[n]) n++;
    *len = n * 2;
    return p;
}

const char *sqlite3_errmsg_interop(sqlite3 *db, int *len) { return utf8(sqlite3_errmsg(db), len); }
const char *sqlite3_bind_parameter_name_interop(sqlite3_stmt *s, int i, int *len) { return utf8(sqlite3_bind_parameter_name(s, i), len); }
const char *sqlite3_column_name_interop(sqlite3_stmt *s, int i, int *len) { return utf8(sqlite3_column_name(s, i), len); }
const void *sqlite3_column_name16_interop(sqlite3_stmt *s, int i, int *len) { return utf16(sqlite3_column_name16(s, i), len); }
const char *sqlite3_column_decltype_interop(sqlite3_stmt *s, int i, int *len) { return utf8(sqlite3_column_decltype(s, i), len); }
const void *sqlite3_column_decltype16_interop(sqlite3_stmt *s, int i, int *len) { return utf16(sqlite3_column_decltype16(s, i), len); }
const char *sqlite3_column_database_name_interop(sqlite3_stmt *s, int i, int *len) { return utf8(sqlite3_column_database_name(s, i), len); }
const void *sqlite3_column_database_name16_interop(sqlite3_stmt *s, int i, int *len) { return utf16(sqlite3_column_database_name16(s, i), len); }
const char *sqlite3_column_table_name_interop(sqlite3_stmt *s, int i, int *len) { return utf8(sqlite3_column_table_name(s, i), len); }
const void *sqlite3_column_table_name16_interop(sqlite3_stmt *s, int i, int *len) { return utf16(sqlite3_column_table_name16(s, i), len); }
const char *sqlite3_column_origin_name_interop(sqlite3_stmt *s, int i, int *len) { return utf8(sqlite3_column_origin_name(s, i), len); }
const void *sqlite3_column_origin_name16_interop(sqlite3_stmt *s, int i, int *len) { return utf16(sqlite3_column_origin_name16(s, i), len); }

const unsigned char *sqlite3_column_text_interop(sqlite3_stmt *s, int i, int *len)
{
    const unsigned char *p = sqlite3_column_text(s, i);
    *len = sqlite3_column_bytes(s, i);
    return p;
}

const void *sqlite3_column_text16_interop(sqlite3_stmt *s, int i, int *len)
{
    const void *p = sqlite3_column_text16(s, i);
    *len = sqlite3_column_bytes16(s, i);
    return p;
}

const unsigned char *sqlite3_value_text_interop(sqlite3_value *v, int *len)
{
    const unsigned char *p = sqlite3_value_text(v);
    *len = sqlite3_value_bytes(v);
    return p;
}

const void *sqlite3_value_text16_interop(sqlite3_value *v, int *len)
{
    const void *p = sqlite3_value_text16(v);
    *len = sqlite3_value_bytes16(v);
    return p;
}

int sqlite3_table_column_metadata_interop(sqlite3 *db, const char *dbName, const char *table, const char *column,
    const char **dataType, const char **collSeq, int *notNull, int *primaryKey, int *autoInc, int *dtLen, int *csLen)
{
    int rc = sqlite3_table_column_metadata(db, dbName, table, column, dataType, collSeq, notNull, primaryKey, autoInc);
    utf8(*dataType, dtLen);
    utf8(*collSeq, csLen);
    return rc;
}
