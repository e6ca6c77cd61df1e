/*
 * Declares agency storage. The synchronous upsert, remove and lookup members return bool success
 * flags, ObservableCollections or single items. The three Task members fetch or update assignment
 * and agency data asynchronously. Pagegroups and assignments are addressed by their own id
 * together with an agency id.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using Util.MVVM;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace MiteRia.Model.Interface
{
    public interface IAgencyModel
    {
        bool UpsertAgency(IAgency agency);
        bool RemoveAgency(int agencyId);
        ObservableCollection<IAgency> GetAgencies();
        IAgency GetAgency(int id);
        Task<IAssignment> GetAssignment(string assignment_id, int agency_id);
        Task FetchAgencyDataAndUpdateAgencyById(int agency_id);
        Task<bool> UpdateAgencyAssignmentsWithId(string assignment_id, int agency_id);
        IPagegroup GetPagegroup(int pagegroup_id, int agency_id);
        bool UpsertPagegroup(IPagegroup pagegroup, int agency_id);
        bool UpdateAgencyShift(int agency_id, string shift);
        ObservableCollection<IAssignment> GetAgencysAssignments(int agency_id);
        bool HasEditChatCapability(int agencyId);
        void onAgencyCacheDataChange();
    }
}
