/*
 * Holds app-wide settings as public static fields: the API base address, the agreement text that
 * AgreementPage puts into its label when it is built, and a reference date parsed from a string.
 * The fields are not readonly, so any code in the assembly can reassign them, and every reader
 * then sees the new value.
 */
using System;
using Xamarin.Forms;

namespace BelnoLin
{
    /// <summary>
    /// With no access modifier, this class is internal, so only code in this assembly can reach
    /// these settings.
    /// </summary>
    class Constants
    {
        /// <summary>
        /// All members are static, so an instance carries no state.
        /// </summary>
        public Constants()
        {
        }

        /// <summary>
        /// The trailing slash means a relative path appended to it, such as
        /// "api/account/AgreementAccepted", needs no separator of its own.
        /// </summary>
        public static String apiUrl = "https://employee-api.example/";
        /// <summary>
        /// AgreementPage copies this value into its label once, in its constructor, so reassigning
        /// it later changes only pages built afterwards.
        /// </summary>
        public static String Agreement = "Lorem ipsum dolor sit amet, brute dicunt est eu. Ut pri habeo melius animal. Vero etiam ne nec, sit enim delenit interesset in. Sed nominati iudicabit definitiones et, cu eirmod corrumpit intellegat mei. Ut pro mutat nemore, est ad solum veniam, sit ferri fabulas cu. Ea choro voluptaria mea, qui te labore eirmod. Vim nobis admodum repudiandae ei, justo ignota his ad.Nam at harum recteque.Cu stet consul vel. Purto scripta persecuti ea eos, ei his recusabo quaestio. Eu reque labore lucilius ius.Evertitur incorrupte disputando has eu, te vis dicit dolor mediocrem.His in facer epicurei. Nominati philosophia eam te. Sonet soleat sit ad, ei sumo invenire abhorreant cum, at ridens intellegat nec. Eos ornatus feugait ei, graece scripserit cu ius. Vis ne reque aliquid, habeo nulla nobis ad vix. Mel no quaeque indoctum consequat, nonumy voluptaria in pri.Eos impetus fierent consulatu et, quis noster tamquam ex mea.Eam ut omnium iuvaret euripidis, in nisl salutatus principes duo, iudico corpora accommodare et vim.Erant utroque graecis ex pro, tation debitis nec ei. Ea fastidii inimicus pertinacia nec.Ea ignota imperdiet qui, cu has malorum convenire quaerendum. Causae viderer principes no est, has ea nostrum assentior efficiantur.Splendide prodesset quo ut, mea at facete aperiri. Ea perfecto mediocrem qui, sint exerci qualisque his ne.Ne nominavi molestie vis. Usu partem graecis corrumpit te, lucilius ocurreret ne per. Ex per doming adipiscing. Dolorem pertinax his cu, at invidunt perfecto usu. Te eam quidam dolorum, id putent tamquam mei. Mea an quod saepe signiferumque.Ei intellegat liberavisse mei, pro ne tation utinam vituperata, petentium instructior mea eu. Mei id dicat mandamus rationibus, idque nostrum sit ad. Odio solet petentium vel ad.Has constituto incorrupte elaboraret no.Ea decore oblique ius. Ne molestiae delicatissimi quo. Nam fabellas similique an. Debet nostrum ea pri, vix at scripta intellegebat. Usu et error graece eloquentiam.Nec ea accusam postulant, simul postea mediocritatem nam at.Ad has aliquam equidem consulatu, nec ex tantas partem. Eos an quem inimicus, no vix explicari repudiare. At case liberavisse mel. Corrumpit voluptatum cum ex, ut expetenda mnesarchum repudiandae sed.Eum everti fierent salutandi no, eos in audire legendos democritum, imperdiet liberavisse ne vis. Eos no habeo graeco timeam, eros fuisset petentium eam ex.Eu laudem quidam minimum eos, usu an amet elitr sadipscing, sea dicunt corrumpit id. Est no delenit posidonium. Te quidam percipitur honestatis vel, nec eros timeam ex. Sea nullam molestiae ea. Te sea sale dicant pertinax, qui an molestiae rationibus. Inani intellegat ne per, cum ancillae epicurei an.";
        /// <summary>
        /// DateTime.Parse uses the current culture and runs during static initialization, so a
        /// parse failure surfaces as a TypeInitializationException on first use of Constants.
        /// </summary>
        public static DateTime LastAgreement = DateTime.Parse("01/01/2018");
    }
}
