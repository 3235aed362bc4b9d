/*
 * Result codes shared by the file-system calls and the FsLib wrapper, with explicit int values
 * from 0 to 38. Callers test for F_NO_ERROR and treat every other value as a failure, apart from
 * the few codes FsLib gives a special meaning.
 */
namespace FS
{
    internal enum FS_ERR : int
    {
        /// <summary>
        /// This is the only success value, and every check in FsLib compares against it.
        /// </summary>
        F_NO_ERROR = 0,
        F_ERR_INVALIDDRIVE = 1,
        F_ERR_NOTFORMATTED = 2,
        F_ERR_INVALIDDIR = 3,
        F_ERR_INVALIDNAME = 4,
        /// <summary>
        /// LoadDirectory gets this from the catalog call at the end of a normal listing and turns
        /// it into success.
        /// </summary>
        F_ERR_NOTFOUND = 5,
        F_ERR_DUPLICATED = 6,
        F_ERR_NOMOREENTRY = 7,
        F_ERR_NOTOPEN = 8,
        F_ERR_EOF = 9,
        F_ERR_RESERVED = 10,
        F_ERR_NOTUSEABLE = 11,
        F_ERR_LOCKED = 12,
        F_ERR_ACCESSDENIED = 13,
        F_ERR_NOTEMPTY = 14,
        F_ERR_INITFUNC = 15,
        F_ERR_CARDREMOVED = 16,
        F_ERR_ONDRIVE = 17,
        F_ERR_INVALIDSECTOR = 18,
        F_ERR_READ = 19,
        F_ERR_WRITE = 20,
        F_ERR_INVALIDMEDIA = 21,
        F_ERR_BUSY = 22,
        F_ERR_WRITEPROTECT = 23,
        F_ERR_INVFATTYPE = 24,
        F_ERR_MEDIATOOSMALL = 25,
        F_ERR_MEDIATOOLARGE = 26,
        F_ERR_NOTSUPPSECTORSIZE = 27,
        F_ERR_UNKNOWN = 28,
        F_ERR_DRVALREADYMNT = 29,
        F_ERR_TOOLONGNAME = 30,
        F_ERR_NOTFORREAD = 31,
        F_ERR_DELFUNC = 32,
        F_ERR_ALLOCATION = 33,
        F_ERR_INVALIDPOS = 34,
        F_ERR_NOMORETASK = 35,
        F_ERR_NOTAVAILABLE = 36,
        F_ERR_TASKNOTFOUND = 37,
        F_ERR_UNUSABLE = 38,
    }
}
