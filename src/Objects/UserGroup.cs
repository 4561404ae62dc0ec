/*
 * Wraps a server user-group entry, taking its group id and name; ToString returns Name so a group
 * displays by its name.
 */
using static evrilix.ReportServer.ClientApi.Services.UserGroupService;

namespace evrilix.ReportServer.ClientApi.Objects
{
    public class UserGroup
    {
        public string Id { get; internal set; }
        public string Name { get; set; }

        internal UserGroup(UserGroupEntry userGroupDto)
        {
            Id = userGroupDto.GroupId;
            Name = userGroupDto.Name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
