/*
 * Keeps the agency cache returned by storageAccess.AgenciesData() in step with server data and
 * answers lookups from it. Each method fetches that shared ObservableCollection again, finds an
 * agency by Id and then reads or changes that cached agency in place. Changes to observable
 * collections go through the dispatch helper: DispatchUIThreadSync in UpsertAgency and
 * RemoveAgency, DispatchUIThread everywhere else. Assignment reads make sure a placeholder
 * assignment with Id "0000000000000000" is present. A missing assignment is fetched from the API
 * by UpdateAgencyAssignmentsWithId, and new agencies and cache changes are reported to the
 * communication model through updateAgencyIds.
 */
using MiteRia.Data;
using MiteRia.Data.Interface;
using MiteRia.Model.Interface;
using MiteRia.Resources.Interface;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MiteRia.Access.Interface;
using Util.StatusResponse;
using System.Net.Http;
using Util.Dispatcher;
using Util.Logger;

namespace MiteRia.Model
{
    public class AgencyModel : IAgencyModel
    {
        private IApiAccess apiAccess;
        private ICommunicationModel communicationModel;
        private IStorageAccess storageAccess;
        private IDeviceSettingsModel deviceSettingsModel;
        /// <summary>
        /// Used to run changes to bound collections on the UI thread; the Sync variant is used
        /// where the following code needs the change to have happened.
        /// </summary>
        private IDispatchHelper _dispatchHelper;
        private ITranslationModel TM;

        public AgencyModel(IApiAccess api, IStorageAccess storageAccess, IDeviceSettingsModel deviceSettingsModel, ICommunicationModel communicationModel, IDispatchHelper dispatchHelper, ITranslationModel translationModel)
        {
            this.apiAccess = api;
            this.storageAccess = storageAccess;
            this.deviceSettingsModel = deviceSettingsModel;
            this.communicationModel = communicationModel;
            this._dispatchHelper = dispatchHelper;
            this.TM = translationModel;
        }

        /**
         * Insert or update agency data:
         */
        public bool UpsertAgency(IAgency agency)
        {
            bool success = false;

            // FirstOrDefault gives null when no cached agency has this Id, and IndexOf(null) then
            // gives -1, which selects the insert branch below.
            var agencies_data = storageAccess.AgenciesData();
            IAgency cache_agency = agencies_data.Where(x => x.Id == agency.Id).FirstOrDefault();
            int agencyIndex = agencies_data.IndexOf(cache_agency);
            if (agencyIndex > -1)
            {
                /** perform dumb update of basic fields (name, lat/lon, shift, sound */
                agencies_data[agencyIndex].Name = agency.Name;
                agencies_data[agencyIndex].Latitude = agency.Latitude;
                agencies_data[agencyIndex].Longitude = agency.Longitude;
                agencies_data[agencyIndex].Sound = agency.Sound;
                agencies_data[agencyIndex].Lock_Pagegroups = agency.Lock_Pagegroups;
                agencies_data[agencyIndex].Shift = agency.Shift;
                agencies_data[agencyIndex].Lock_Shift = agency.Lock_Shift;
                agencies_data[agencyIndex].Previous_Shift = agency.Previous_Shift;
                agencies_data[agencyIndex].Default_Pagegroup_Id = agency.Default_Pagegroup_Id;


                List<IPagegroup> masterPagegroups = agencies_data[agencyIndex].Pagegroups;
                var newGroups = agency.Pagegroups.Where(x => masterPagegroups.Where(y => y.Id.Equals(x.Id)).FirstOrDefault() == null).ToList();
                var otherGroups = agency.Pagegroups.Where(x => masterPagegroups.Where(y => y.Id.Equals(x.Id)).FirstOrDefault() != null).ToList();
                var changedGroups = otherGroups.Where(x => !masterPagegroups.Where(y => y.Id.Equals(x.Id)).FirstOrDefault().Equals(x)).ToList();
                var removedGroups = masterPagegroups.Where(x => agency.Pagegroups.Where(y => y.Id.Equals(x.Id)).FirstOrDefault() == null).ToList();

                // The incoming agency's lists replace the cached ones as a whole rather than being
                // merged item by item.
                agencies_data[agencyIndex].Pagegroups = agency.Pagegroups;

                /*
                 * update the 
                 * - vocab
                 * - capabilities
                 * - assignment
                 */
                List<String> otherVocab = agencies_data[agencyIndex].Response_Vocabulary.Where(x => agency.Response_Vocabulary.Where(y => y.Equals(x)).FirstOrDefault() == null).ToList();
                var newVocab = agency.Response_Vocabulary.Where(x => agencies_data[agencyIndex].Response_Vocabulary.Where(y => y.Equals(x)).FirstOrDefault() == null).ToList();

                // Vocabulary is replaced as a whole, like page groups.
                agencies_data[agencyIndex].Response_Vocabulary = agency.Response_Vocabulary;

                List<String> otherCapabilities = agencies_data[agencyIndex].Capabilities.Where(x => agency.Capabilities.Where(y => y.Equals(x)).FirstOrDefault() == null).ToList();
                var newCapabilities = agency.Capabilities.Where(x => agencies_data[agencyIndex].Capabilities.Where(y => y.Equals(x)).FirstOrDefault() == null).ToList();
                agencies_data[agencyIndex].Capabilities = agency.Capabilities;

                var existingAssignments = agencies_data[agencyIndex].Assignments.ToList();
                var newAssignments = agency.Assignments.Where(x => existingAssignments.Where(y => y.Id.Equals(x.Id)).FirstOrDefault() == null).ToList();
                var otherAssignments = agency.Assignments.Where(x => existingAssignments.Where(y => y.Id.Equals(x.Id)).FirstOrDefault() != null).ToList();
                var changedAssignments = otherAssignments.Where(x => !existingAssignments.Where(y => y.Id.Equals(x.Id)).FirstOrDefault().Equals(x)).ToList();
                var removedAssignments = existingAssignments.Where(x => agency.Assignments.Where(y => y.Id.Equals(x.Id)).FirstOrDefault() == null).ToList();

                // The incoming assignments replace the cached ones, so the placeholder is added
                // again below.
                agencies_data[agencyIndex].Assignments = agency.Assignments;

                // Runs synchronously on the UI thread, so the placeholder has been added when the
                // method returns. Unlike the placeholder from AssignmentsWithUnassigned, this one
                // carries the agency's Id.
                _dispatchHelper.DispatchUIThreadSync(() =>
                {
                    agencies_data[agencyIndex].Assignments.Add(new Assignment { Id = "0000000000000000", Description = "", Agency = agencies_data[agencyIndex].Id, LocationId = 0, Override = false, Title = TM["UNASSIGNED"] });
                });

                success = true;
            }
            else
            {
                // A new agency is appended without dispatching. Only this branch reports the Id
                // list, because the update branch matched on Id and left the set of Ids unchanged.
                agencies_data.Add(agency);
                communicationModel.updateAgencyIds(storageAccess.AgenciesData());
                success = true;
            }
            // Both branches set success, so the result is always true.
            return success;
        }

        /// <summary>
        /// Removes a cached agency by Id and reports success whether or not it was cached.
        /// </summary>
        public bool RemoveAgency(int agencyId)
        {
            bool success = false;
            var agencies_data = storageAccess.AgenciesData();
            IAgency cache_agency = agencies_data.Where(x => x.Id == agencyId).FirstOrDefault();
            int agencyIndex = agencies_data.IndexOf(cache_agency);
            if (agencyIndex > -1)
            {
                // Index and Id are checked again inside the UI-thread action. The collection can
                // change between the lookup above and the moment the action runs, and a stale
                // index could otherwise remove the wrong agency or go out of range.
                _dispatchHelper.DispatchUIThreadSync(() =>
                {
                    if (agencies_data.Count > agencyIndex && agencies_data[agencyIndex].Id == agencyId)
                    {
                        agencies_data.RemoveAt(agencyIndex);
                    }
                });
                success = true;
            }
            else
            {
                // An agency that isn't cached counts as removed, so calling this twice still
                // returns true.
                success = true;
            }
            return success;
        }

        /**
         * Get various agency data
         */
        public ObservableCollection<IAgency> GetAgencies()
        {
            // Returns the cache collection itself, after changing each agency in it.
            ObservableCollection<IAgency> agencies = storageAccess.AgenciesData();
            //Sort each agency's alerts in new-to-old order
            for (int i = 0; i < agencies.Count; i++)
            {
                if (agencies[i].Alerts != null)
                {
                    // Replaces Alerts with a new collection sorted newest first by Received. Code
                    // holding the old collection instance does not see the new order.
                    agencies[i].Alerts = new ObservableCollection<IAlert>(agencies[i].Alerts.OrderByDescending(x => x.Received));
                }

                // Adds the placeholder assignment if it is missing.
                agencies[i].Assignments = AssignmentsWithUnassigned(agencies[i].Assignments);
            }
            return agencies;
        }

        /// <summary>
        /// Gives null for an unknown Id. For a known Id, the cached agency is sorted and given the
        /// placeholder, the same way GetAgencies does it.
        /// </summary>
        public IAgency GetAgency(int id)
        {
            IAgency agency = null;
            agency = storageAccess.AgenciesData().Where(x => x.Id == id).FirstOrDefault();

            if (agency != null)
            {
                //sort alerts
                if (agency.Alerts != null)
                {
                    agency.Alerts = new ObservableCollection<IAlert>(agency.Alerts.OrderByDescending(x => x.Received));
                }

                agency.Assignments = AssignmentsWithUnassigned(agency.Assignments);
            }

            return agency;
        }

        /// <summary>
        /// Looks in the cache first. On a miss it asks UpdateAgencyAssignmentsWithId to load the
        /// assignment from the API and then reads the cache again. It gives null if the assignment
        /// still can't be found.
        /// </summary>
        public async Task<IAssignment> GetAssignment(string assignment_id, int agency_id)
        {
            IAssignment assignment = null;

            var agencies_data = storageAccess.AgenciesData();

            IAgency cache_agency = agencies_data.Where(x => x.Id == agency_id).FirstOrDefault();
            int agencyIndex = agencies_data.IndexOf(cache_agency);
            if (agencyIndex > -1)
            {
                assignment = agencies_data[agencyIndex].Assignments.Where(x => x.Id.Equals(assignment_id)).FirstOrDefault();
            }

            if (assignment == null)
            {
                // The lookup after the await uses the agencies_data reference and agencyIndex
                // taken before it.
                if(await UpdateAgencyAssignmentsWithId(assignment_id, agency_id))
                {
                    assignment = agencies_data[agencyIndex].Assignments.Where(x => x.Id.Equals(assignment_id)).FirstOrDefault();
                } else
                {
                    A91Logger.WriteLine("failed to update the databse with a new assignment");
                }
            }

            return assignment;
        }

        /// <summary>
        /// Goes through GetAgency, so it also re-sorts alerts and adds the placeholder. It is true
        /// only when Capabilities contains the exact string "edit_chat".
        /// </summary>
        public bool HasEditChatCapability(int agencyId)
        {
            bool retval = false;
            IAgency agency = this.GetAgency(agencyId);

            if (agency != null && agency.Capabilities != null)
            {
                var cap_item = agency.Capabilities.Where(x => x.Equals("edit_chat")).FirstOrDefault();
                if (cap_item != null)
                {
                    retval = true;
                }
            }

            return retval;
        }

        /// <summary>
        /// Fetches the agency from the API but copies only its Response_Vocabulary into the cached
        /// agency with the same Id. If the call fails, nothing happens.
        /// </summary>
        public async Task FetchAgencyDataAndUpdateAgencyById(int agency_id)
        {
            String deviceCode = deviceSettingsModel.GetDeviceCode();

            IStatusResponse<IAgency> agencyApiResponse = await apiAccess.GetAgencyDataById(deviceCode, agency_id);

            if (agencyApiResponse.Success)
            {
                var agencies_data = storageAccess.AgenciesData();
                for (int i = 0; i < agencies_data.Count; i++)
                {
                    IAgency alert_agency = agencies_data[i];
                    if (alert_agency.Id == agency_id)
                    {
                        // The lambda captures alert_agency, which is declared inside the loop, so
                        // each queued action updates its own agency. Capturing the loop counter i
                        // would use the value i has when the action runs.
                        _dispatchHelper.DispatchUIThread(() =>
                        {
                            alert_agency.Response_Vocabulary = agencyApiResponse.Result.Response_Vocabulary;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes one assignment of a cached agency from the API. It is true when the assignment
        /// was added, or was already there as the same instance. If the API call fails, the cached
        /// assignment with that Id is removed and the result is false. With an empty device code,
        /// the result is false and no call is made.
        /// </summary>
        public async Task<bool> UpdateAgencyAssignmentsWithId(String assignment_id, int agency_id)
        {
            bool success = false;

            var agencies_data = storageAccess.AgenciesData();
            String deviceCode = deviceSettingsModel.GetDeviceCode();
            if (!String.IsNullOrEmpty(deviceCode))
            {
                var assignmentApiResponse = await apiAccess.GetAssignmentById(deviceCode, assignment_id, agency_id);
                if (assignmentApiResponse.Success)
                {
                    var assignment = assignmentApiResponse.Result;
                    IAgency cache_agency = agencies_data.Where(x => x.Id == agency_id).FirstOrDefault();
                    int agencyIndex = agencies_data.IndexOf(cache_agency);
                    if (agencyIndex > -1)
                    {
                        // IndexOf finds the assignment by its Equals, while the next line finds it
                        // by Id, so the two lookups can disagree.
                        int assignment_index = agencies_data[agencyIndex].Assignments.IndexOf(assignment);
                        var agencyAssignment = agencies_data[agencyIndex].Assignments.Where(x => x.Id.Equals(assignment_id)).FirstOrDefault();
                        if (assignment_index > -1)
                        {
                            // != on interface-typed variables compares references, so this checks
                            // whether the cached object is the same instance as the API result.
                            if (agencyAssignment != assignment)
                            {
                                // Replaces the equal but distinct cached instance at its position,
                                // so the collection keeps its order.
                                agencies_data[agencyIndex].Assignments[assignment_index] = assignment;
                            }
                            else
                            {
                                success = true;
                            }
                        }
                        else
                        {
                            // The add is queued on the UI thread, so the new assignment may not be
                            // in the collection yet when the next line runs.
                            _dispatchHelper.DispatchUIThread(() =>
                            {
                                agencies_data[agencyIndex].Assignments.Add(assignment);
                            });

                            // Polls at most 10 times with 100 ms sleeps, so it waits up to about 1
                            // second. Thread.Sleep blocks the calling thread for that time.
                            int attempts_to_get_value = 0;
                            //wait 1 second for the value to show in the pagegroup; otherwise, it causes issues later.
                            while (agencies_data[agencyIndex].Assignments.Where(x => x.Id == assignment.Id).FirstOrDefault() == null && attempts_to_get_value < 10)
                            {
                                System.Threading.Thread.Sleep(100);
                                attempts_to_get_value++;
                            }
                            // Set to true after polling, whether or not the assignment showed up.
                            success = true;
                        }
                    }
                } else
                {
                    // The API reported failure, so the cached assignment with this Id is removed.
                    IAgency cache_agency = agencies_data.Where(x => x.Id == agency_id).FirstOrDefault();
                    int agencyIndex = agencies_data.IndexOf(cache_agency);
                    if (agencyIndex > -1)
                    {
                        IAssignment assignment = agencies_data[agencyIndex].Assignments.Where(x => x.Id == assignment_id).FirstOrDefault();
                        if (assignment != null)
                        {
                            //remove the assignment
                            _dispatchHelper.DispatchUIThread(() =>
                            {
                                agencies_data[agencyIndex].Assignments.Remove(assignment);
                            });
                        }
                    }


                }
            }

            return success;
        }

        /// <summary>
        /// Gives null when either the agency or the page group isn't cached.
        /// </summary>
        public IPagegroup GetPagegroup(int pagegroup_id, int agency_id)
        {
            IPagegroup pagegroup = null;
            IAgency agency = storageAccess.AgenciesData().Where(x => x.Id == agency_id).FirstOrDefault();
            if(agency != null)
            {
                pagegroup = agency.Pagegroups.Where(x => x.Id == pagegroup_id).FirstOrDefault();
            }
            return pagegroup;
        }

        /// <summary>
        /// Replaces the cached page group with the same Id, or appends it if there is none.
        /// Pagegroups is a List, so it is changed directly without dispatching. Gives false when
        /// the agency isn't cached.
        /// </summary>
        public bool UpsertPagegroup(IPagegroup pagegroup, int agency_id)
        {
            bool success = false;
            var agencies_data = storageAccess.AgenciesData();
            IAgency cache_agency = agencies_data.Where(x => x.Id == agency_id).FirstOrDefault();
            int agencyIndex = agencies_data.IndexOf(cache_agency);
            if (agencyIndex > -1)
            {
               int pagegroupIndex = agencies_data[agencyIndex].Pagegroups.FindIndex(x => x.Id == pagegroup.Id);
               if(pagegroupIndex > -1)
                {
                    agencies_data[agencyIndex].Pagegroups[pagegroupIndex] = pagegroup;

                } else
                {
                    agencies_data[agencyIndex].Pagegroups.Add(pagegroup);
                }

                success = true;
            }            

            return success;
        }

        /// <summary>
        /// Sets only Shift. Previous_Shift and Lock_Shift stay as they are. Gives false for an
        /// unknown agency.
        /// </summary>
        public bool UpdateAgencyShift(int agency_id, String shift)
        {
            bool success = false;
            var agencies_data = storageAccess.AgenciesData();
            IAgency cache_agency = agencies_data.Where(x => x.Id == agency_id).FirstOrDefault();
            int agencyIndex = agencies_data.IndexOf(cache_agency);
            if (agencyIndex > -1)
            {
                agencies_data[agencyIndex].Shift = shift;
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Gives the agency's cached collection itself, or a new empty one for an unknown agency.
        /// Either way the placeholder is then added.
        /// </summary>
        public ObservableCollection<IAssignment> GetAgencysAssignments(int agency_id)
        {
            var assignments = new ObservableCollection<IAssignment>();

            var agencies_data = storageAccess.AgenciesData();
            IAgency cache_agency = agencies_data.Where(x => x.Id == agency_id).FirstOrDefault();
            int agencyIndex = agencies_data.IndexOf(cache_agency);
            if (agencyIndex > -1)
            {
                assignments = agencies_data[agencyIndex].Assignments;
            }
            assignments = AssignmentsWithUnassigned(assignments);
            return assignments;
        }

        /// <summary>
        /// Adds the placeholder with Id "0000000000000000" only when no assignment has that Id, and
        /// returns the same collection instance. The add is queued through DispatchUIThread and has
        /// no Agency value.
        /// </summary>
        private ObservableCollection<IAssignment> AssignmentsWithUnassigned(ObservableCollection<IAssignment> assignments)
        {
            if (assignments.Where(x => x.Id.Equals("0000000000000000")).FirstOrDefault() == null)
            {
                _dispatchHelper.DispatchUIThread(() =>
                {
                    assignments.Add(new Assignment { Id = "0000000000000000", Description = "", LocationId = 0, Override = false, Title = TM["UNASSIGNED"] });
                });

            }
            return assignments;
        }

        /// <summary>
        /// Sends the current agency list to the communication model again, so it can refresh its
        /// Ids after the cache changes.
        /// </summary>
        public void onAgencyCacheDataChange()
        {
            communicationModel.updateAgencyIds(storageAccess.AgenciesData());
        }
    }
}
