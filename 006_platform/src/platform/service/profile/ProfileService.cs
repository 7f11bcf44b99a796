/*
 * Provides profile lookup and per-profile data that is created on first access. GetData reads the
 * stored ProfileData. When none exists, it fetches the Profile through ProfileService, builds a
 * record with the configured starting gold, and saves it. Either way, UpdateRating is called on
 * the record before it is returned. ProfileService reads profiles through its DAO, by int id or by
 * uuid via a named query. Both static Get methods resolve the instance registered in the server
 * container.
 */
using System;
using com.valralor.commons.ioc.container;
using com.valralor.commons.system;
using platform.bootstrapper;
using platform.model.entity;
using platform.model.entity.vars;

namespace platform.service.profile
{
    public class ProfileDataFactory
    {
        public ProfileData CreateProfileData(Profile profile)
        {
            // New data starts with the gold amount configured in Vars.
            return new ProfileData(profile, Vars.StartGold());
        }
    }

    public class ProfileDataService
    {
        readonly Dao<ProfileData, int?> profileDataDao;

        readonly ProfileDataFactory profileDataFactory;

        readonly ProfileService profileService;

        public ProfileDataService(Dao<ProfileData, int?> profileDataDao, ProfileDataFactory profileDataFactory, ProfileService profileService)
        {
            this.profileDataDao = profileDataDao;
            this.profileDataFactory = profileDataFactory;
            this.profileService = profileService;
        }

        public ProfileData GetData(int? profileIntId)
        {
            // A null id is rejected here, before any DAO lookup.
            ObjectHelper.VerifyNotNull("Profile int id", profileIntId);
            return FindOrCreateProfileData(profileIntId);
        }

        ProfileData FindOrCreateProfileData(int? profileIntId)
        {
            var profileData = profileDataDao.FindById(profileIntId);
            if (profileData == null)
            {
                profileData = CreateNewProfileData(profileIntId);
            }
            // The rating is refreshed on both found and newly created records; nothing here saves
            // that refresh.
            profileData.UpdateRating();
            return profileData;
        }

        ProfileData CreateNewProfileData(int? profileIntId)
        {
            var profile = profileService.GetById(profileIntId);
            // An unknown id throws ArgumentException, so no data record is ever stored for a
            // missing profile.
            if (profile == null)
            {
                throw new ArgumentException("Invalid profile int id.");
            }
            var result = profileDataFactory.CreateProfileData(profile);
            // The instance returned by Save is the one handed back, not the object that was passed
            // in.
            result = SaveData(result);
            return result;
        }

        public ProfileData SaveData(ProfileData profileData)
        {
            ObjectHelper.VerifyNotNull("Profile data", profileData);
            return profileDataDao.Save(profileData);
        }

        public static ProfileDataService Get()
        {
            // Resolved from the container on every call; because it is registered with CACHE,
            // every call yields the same instance.
            return ServerContainer.GetContainer().GetComponent<ProfileDataService>();
        }
    }

    public class ProfileService
    {
        readonly Dao<Profile, int?> profileDao;

        public ProfileService(Dao<Profile, int?> profileDao)
        {
            this.profileDao = profileDao;
        }
        
        /// <summary>
        /// Finds a profile by its internal int id in the database.
        /// </summary>
        /// <param name="profileIntId">an internal profile int id.</param>
        /// <returns>the profile if found, otherwise null.</returns>
        public Profile GetById(int? profileIntId)
        {
            ObjectHelper.VerifyNotNull("Profile int id", profileIntId);
			return profileDao.FindById(profileIntId);
        }
        
        /// <summary>
        /// Finds a profile by its uuid.
        /// </summary>
        /// <param name="profileId">a profile id.</param>
        /// <returns>the profile if found, otherwise null.</returns>
        public Profile GetByUuid(string profileId)
        {
            ObjectHelper.VerifyNotNull("Profile id", profileId);
            // The uuid is the named query's only parameter, and at most one profile is expected.
            return profileDao.FindOneByNamedQuery("Profile.findByUuid", new object[] { profileId });
        }

        public static ProfileService Get()
        {
            return ServerContainer.GetContainer().GetComponent<ProfileService>();
        }
    }
}
