/*
 * Read access to an address book: one entry by ID, the entry count, all entries, or one page of
 * entries that is filtered and sorted.
 */
using Ozeki.Common;
using VELVENIXCommon.Model.Addressbook;

namespace VELVENIX
{
    public interface IAddressbookProvider
    {
        AddressbookEntry GetEntryById(string id);

        int GetEntryCount();
        AddressbookEntries GetEntries();
        AddressbookEntries GetEntriesPaged(int pageNumber, int rowsPerPage, bool ascending, AddressbookFilter filter);
    }
}
