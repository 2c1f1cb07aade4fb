/*
 * Holds the built-in SQL keywords as one newline-separated string. Initialize hands that string to
 * the module manager as a single keyword set, used for both completion and highlighting.
 */
using TeldaVan.Core.DbShellApi;
using TeldaVan.Core.Project;

namespace TeldaVan.Core.Utility
{
    /// <summary>
    /// Registers the built-in SQL keywords before the modules add their own keyword sets.
    /// </summary>
    public static class TeldaVanKeywordsProvider
    {
        /// <summary>
        /// One lowercase keyword per line, taken from the verbatim string's line breaks, so a new
        /// keyword needs its own line with no leading spaces.
        /// </summary>
        const string SqlKeywords = @"select
from
where
group
by
having
order
asc
desc
insert
into
values
update
set
delete
join
inner
left
right
outer
cross
on
and
or
not
null
is
in
like
between
exists
as
distinct
top
union
all
case
when
then
else
end
create
alter
drop
table
view
index
procedure
function
trigger
exec
execute
declare
begin
commit
rollback
transaction";

        public static void Initialize()
        {
            ModuleManager.Instance.Add(new KeywordSet
            {
                AddonId = "teldavan.sql.keywords",
                Keywords = SqlKeywords,
                UseInCompletion = true,
                UseInHighlighting = true,
            });
        }
    }
}
