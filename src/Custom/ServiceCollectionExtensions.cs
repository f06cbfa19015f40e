/*
 * Registers GraphQL customisations in a dependency-injection service collection through one
 * extension method. It first registers the CustomQueries type as a custom API, then adds 34
 * argument descriptors one after another. Each descriptor is a CustomArgumentInfo that gives a CLR
 * type for the argument's value, the argument's name, a description, an owner, the fields it
 * attaches to and a user data key. Thirty-two descriptors set Owner to "_Mutation"; the two
 * file-owner arguments leave Owner unset. The only shared state is one static string array, which
 * one descriptor uses as its field list; every other list is built inline.
 */
using Briraria.Delo.Platform.Storage.CustomArguments;
using Briraria.Platform.GraphQL.Services.CustomArgumentResolving;
using Briraria.Platform.GraphQL.Services.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace Briraria.Delo.GraphQL.Module.Custom
{
  /// <summary>
  /// Расширение с регистрацией кастомных аргументов
  /// </summary>
  public static class ServiceCollectionExtensions
  {
    /// <summary>
    /// Регистрация кастомных полей и аргументов
    /// </summary>
    public static void AddGraphQLCustomFieldsAndArguments(this IServiceCollection services)
    {
      #region Регистрация кастомных полей

      // Registers CustomQueries by type argument alone: no instance or descriptor is passed.
      // Because this call and every argument registration below sit in the same method, a host
      // that invokes the extension gets the custom queries and all arguments together. Nothing
      // here lets a caller register one part without the other. The method returns void, so it
      // cannot be chained.
      services.AddGraphQLCustomApi<CustomQueries>();

      #endregion

      #region Регистрация кастомных аргументов
      
      #region _Mutation
      
      // Attaches transferChild to one field, updatePrjPrepTask, which also receives
      // removeFromCabinet further down. In this entry and in every other "_Mutation" entry of this
      // method, Name and UserDataKey hold the same string. A new entry that follows the pattern
      // should keep them equal and pick a name not already used by the 34 registrations here.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentTransferChild),                                                                                 // Тип аргумента
        Name = "transferChild",                                                                                                             // Имя аргумента
        Description = @"Закрытие пользовательских задач",                                                                                     // Описание аргумента
        Owner = "_Mutation",                                                                                                                // Точка подключения аргумента
        Fields = new[] { "updatePrjPrepTask" },                                                                                             // Поле(я), к которым подключается аргумент
        UserDataKey = "transferChild"                                                                                                       // Пользовательский ключ аргумента
      });
      
      // endorseTaskAdd goes only to updatePrjEndorseTask. That field ends up with three custom
      // arguments from this method: endorseTaskAdd, removeFromCabinet and autoEndorse. Each has
      // its own CLR type and its own name, so a single update of that field can carry any
      // combination of the three.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentEndorseTaskAdd),                                                                                // Тип аргумента
        Name = "endorseTaskAdd",                                                                                                            // Имя аргумента
        Description = @"Передача визы и закрытие",                                                                                           // Описание аргумента
        Owner = "_Mutation",                                                                                                                // Точка подключения аргумента
        Fields = new[] { "updatePrjEndorseTask" },                                                                                          // Поле(я), к которым подключается аргумент
        UserDataKey = "endorseTaskAdd"                                                                                                      // Пользовательский ключ аргумента
      });
      
      // removeFromCabinet has the longest field list of all "_Mutation" entries, six names. It
      // covers the two task updates, updatePrjRc, updatePrjSignTask, and both creation and update
      // of PrjVisaSign. The list is a fresh array literal, so changing it affects only this
      // argument and no other registration. updatePrjSignTask gets no other custom argument in
      // this method.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentRemoveFromCabinet),                                                                             // Тип аргумента
        Name = "removeFromCabinet",                                                                                                         // Имя аргумента
        Description = @"Удаление из кабинета",                                                                                              // Описание аргумента
        Owner = "_Mutation",                                                                                                                // Точка подключения аргумента
        Fields = new[]
        {
          "updatePrjRc", "updatePrjPrepTask", "updatePrjEndorseTask", "updatePrjSignTask",
          "updatePrjVisaSign", "createPrjVisaSign"
        },                                                                                                                                  // Поле(я), к которым подключается аргумент
        UserDataKey = "removeFromCabinet"                                                                                                   // Пользовательский ключ аргумента
      });
      // autoEndorse shares its single field, updatePrjEndorseTask, with endorseTaskAdd and
      // removeFromCabinet. Its field list is a one-element array literal. Adding a field here does
      // not make the other two arguments available on that field.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentAutoEndorse),                                                                                //Тип аргумента
        Name = "autoEndorse",                                                                                                            //Имя аргумента
        Description = @"Автоматическое визирование",                                                                                           //Описание аргумента
        Owner = "_Mutation",                                                                                                             //Точка подключения аргумента
        Fields = new[] {"updatePrjEndorseTask"},                                                                                    //Поле(я), к которым подключается аргумент
        UserDataKey = "autoEndorse"                                                                                                       //Пользовательский ключ аргумента
      });
      // cascadeUpdateDeleted targets updateRubricCl only. That name also appears in
      // _classifJoinFields, so updateRubricCl carries two custom arguments: this one and
      // classifJoin. Removing updateRubricCl from the shared array would drop classifJoin from
      // that field and leave cascadeUpdateDeleted in place.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentCascadeUpdateDeleted),                                                                                //Тип аргумента
        Name = "cascadeUpdateDeleted",                                                                                                            //Имя аргумента
        Description = @"Отметка логического удаления для дочерних записей справочника",                                                                                           //Описание аргумента
        Owner = "_Mutation",                                                                                                             //Точка подключения аргумента
        Fields = new[] {"updateRubricCl"},                                                                                    //Поле(я), к которым подключается аргумент
        UserDataKey = "cascadeUpdateDeleted"                                                                                                       //Пользовательский ключ аргумента
      });
      // The field list comes from the static array _classifJoinFields declared at the bottom of
      // the class.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentClassifJoin),                                                                                //Тип аргумента
        Name = "classifJoin",                                                                                                            //Имя аргумента
        Description = @"Признак объединенного сохранения записей справочника",                                                                                           //Описание аргумента
        Owner = "_Mutation",                                                                                                             //Точка подключения аргумента
        Fields = _classifJoinFields,                                                                                    //Поле(я), к которым подключается аргумент
        UserDataKey = "classifJoin"                                                                                                       //Пользовательский ключ аргумента
      });
      // contactJoin goes to updateOrganizCl, which also appears in _classifJoinFields. That field
      // therefore accepts both classifJoin and contactJoin as separate arguments. Each has its own
      // type and user data key, so a client can send one or both.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentContactJoin),                                                                                //Тип аргумента
        Name = "contactJoin",                                                                                                            //Имя аргумента
        Description = @"Признак объединения контактов",                                                                                           //Описание аргумента
        Owner = "_Mutation",                                                                                                             //Точка подключения аргумента
        Fields = new[] {"updateOrganizCl"},                                                                                    //Поле(я), к которым подключается аргумент
        UserDataKey = "contactJoin"                                                                                                       //Пользовательский ключ аргумента
      });
      // dossierJoin is the only argument that this method attaches to updateDossier. The
      // deleteDossier field gets a different argument, useDeletedNumbers. None of the dossier
      // arguments here share a field with each other.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentDossierJoin),                                                                                //Тип аргумента
        Name = "dossierJoin",                                                                                                            //Имя аргумента
        Description = @"Признак объединения досье",                                                                                           //Описание аргумента
        Owner = "_Mutation",                                                                                                             //Точка подключения аргумента
        Fields = new[] {"updateDossier"},                                                                                    //Поле(я), к которым подключается аргумент
        UserDataKey = "dossierJoin"                                                                                                       //Пользовательский ключ аргумента
      });
      
      // registerDocFromPrj reaches two fields of different record families: createDocRc and
      // updatePrjRc. Both fields collect several other arguments in this method, five on
      // createDocRc and six on updatePrjRc. Renaming either field string here must match the
      // renamed field in the other registrations too, or the arguments would split between the old
      // and new names.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentRegisterDocFromPrj),                                                                                // Тип аргумента
        Name = "registerDocFromPrj",                                                                                                            // Имя аргумента
        Description = @"Регистрация из РКПД",                                                                                                   // Описание аргумента
        Owner = "_Mutation",                                                                                                                    // Точка подключения аргумента
        Fields = new[] { "createDocRc", "updatePrjRc" },                                                                                        // Поле(я), к которым подключается аргумент
        UserDataKey = "registerDocFromPrj"                                                                                                      // Пользовательский ключ аргумента
      });
      
      // loggingForDeletedFiles is limited to createDocRc. After all registrations, createDocRc
      // accepts five custom arguments: registerDocFromPrj, loggingForDeletedFiles, clearCtrlRes,
      // skipMandatoryRules and registerFromBufMessage. updateDocRc accepts a different set, so
      // this argument is not available on update.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentLoggingForDeletedFiles),                                                                                // Тип аргумента
        Name = "loggingForDeletedFiles",                                                                                                            // Имя аргумента
        Description = @"Протоколирование удалённых при регистрации РК файлов",                                                                      // Описание аргумента
        Owner = "_Mutation",                                                                                                                        // Точка подключения аргумента
        Fields = new[] { "createDocRc" },                                                                                                           // Поле(я), к которым подключается аргумент
        UserDataKey = "loggingForDeletedFiles"                                                                                                      // Пользовательский ключ аргумента
      });
      // createRefFilePdfVersion is the only argument in this method attached to createRefFile. The
      // refFileType and refFileTypeName pair below lists only read-style RefFile fields and does
      // not include createRefFile. Adding an argument to createRefFile therefore means adding the
      // field name explicitly.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentCreateRefFilePdfVersion),                                                                      // Тип аргумента
        Name = "createRefFilePdfVersion",                                                                                                  // Имя аргумента
        Description = @"Создать новую версию pdf при создании версии черновика",                                                            // Описание аргумента
        Owner = "_Mutation",                                                                                                               // Точка подключения аргумента
        Fields = new[] { "createRefFile" },                                                                                                // Поле(я), к которым подключается аргумент
        UserDataKey = "createRefFilePdfVersion"                                                                                            // Пользовательский ключ аргумента
      });
      // rcSpecMode attaches to updateDocRc only. updateDocRc carries the most custom arguments of
      // any single field here: rcSpecMode, rcSaveMode, clearCtrlRes, rcInReg, skipMandatoryRules
      // and deleteChildren, six in all. Each is a separate name, so they do not overwrite each
      // other.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentRcSpecMode),                                                                                          // Тип аргумента
        Name = "rcSpecMode",                                                                                                                      // Имя аргумента
        Description = @"Спец. режимы при обновлении РК",                                                                                           // Описание аргумента
        Owner = "_Mutation",                                                                                                                      // Точка подключения аргумента
        Fields = new[] { "updateDocRc" },                                                                                                         // Поле(я), к которым подключается аргумент
        UserDataKey = "rcSpecMode"                                                                                                                // Пользовательский ключ аргумента
      });
      // rcSaveMode also targets updateDocRc only. Its description names the RC_SAVE procedure. It
      // has its own argument type, CustomArgumentRcSaveMode, distinct from rcSpecMode's type, even
      // though both attach to the same single field.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentRcSaveMode),                                                                                          // Тип аргумента
        Name = "rcSaveMode",                                                                                                                      // Имя аргумента
        Description = @"Строковый параметр для процедуры RC_SAVE",                                                                                 // Описание аргумента
        Owner = "_Mutation",                                                                                                                      // Точка подключения аргумента
        Fields = new[] { "updateDocRc" },                                                                                                         // Поле(я), к которым подключается аргумент
        UserDataKey = "rcSaveMode"                                                                                                                // Пользовательский ключ аргумента
      });
      // clearCtrlRes is the only one of the three updateDocRc mode arguments registered above and
      // here that also reaches createDocRc. The other two, rcSpecMode and rcSaveMode, are
      // update-only, so this one is usable when a record is created as well as when it is changed.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentClearCtrlRes),                                                                                        // Тип аргумента
        Name = "clearCtrlRes",                                                                                                                    // Имя аргумента
        Description = @"Строковый параметр для процедуры RC_SAVE",                                                                                 // Описание аргумента
        Owner = "_Mutation",                                                                                                                      // Точка подключения аргумента
        Fields = new[] { "createDocRc", "updateDocRc" },                                                                                          // Поле(я), к которым подключается аргумент
        UserDataKey = "clearCtrlRes"                                                                                                              // Пользовательский ключ аргумента
      });
      // printReestr2Journal attaches to updateJournal. journalOpisDel, the last registration in
      // the method, also targets updateJournal, so that field accepts both. deleteJournal receives
      // only journalOpisDel.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentPrintReestr2Journal),                                                                                         // Тип аргумента
        Name = "printReestr2Journal",                                                                                                                     // Имя аргумента
        Description = @"Для установки номера и даты в реестр.",                                                                                           // Описание аргумента
        Owner = "_Mutation",                                                                                                                              // Точка подключения аргумента
        Fields = new[] { "updateJournal" },                                                                                                               // Поле(я), к которым подключается аргумент
        UserDataKey = "printReestr2Journal"                                                                                                               // Пользовательский ключ аргумента
      });
      // rcDeleteSpecMode goes to deleteDocRc. That field gathers three arguments in this method:
      // rcDeleteSpecMode, rcInReg and useDeletedNumbers. Only rcInReg among them is also available
      // on updateDocRc.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentRcDeleteSpecMode),                                                                                            // Тип аргумента
        Name = "rcDeleteSpecMode",                                                                                                                        // Имя аргумента
        Description = @"Спец. условия при удалении РК",                                                                                                   // Описание аргумента
        Owner = "_Mutation",                                                                                                                              // Точка подключения аргумента
        Fields = new[] { "deleteDocRc" },                                                                                                                 // Поле(я), к которым подключается аргумент
        UserDataKey = "rcDeleteSpecMode"                                                                                                                  // Пользовательский ключ аргумента
      });
      // rcInReg spans one update field and one delete field. In its verbatim description string,
      // each doubled quote yields one quote character, so the stored text wraps the mode name in
      // plain double quotes. A single quote at that spot would end the literal early and break
      // compilation.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentRcInReg),                                                                                                     // Тип аргумента
        Name = "rcInReg",                                                                                                                                 // Имя аргумента
        Description = @"Режим ""Регистрация РК""",                                                                                   // Описание аргумента
        Owner = "_Mutation",                                                                                                                              // Точка подключения аргумента
        Fields = new[] { "updateDocRc", "deleteDocRc" },                                                                                                  // Поле(я), к которым подключается аргумент
        UserDataKey = "rcInReg"                                                                                                                           // Пользовательский ключ аргумента
      });
      // removeRefFileEds attaches to deleteRefFileEds; the argument name and the field name use
      // different verbs, and both are used as they stand. It is the only argument in this method
      // on that field, and it is not added to any of the read-style RefFileEds fields listed
      // further down.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentRemoveRefFileEds),                                                                                            // Тип аргумента
        Name = "removeRefFileEds",                                                                                                                        // Имя аргумента
        Description = @"Проверка закрытого ключа",                                                                                                        // Описание аргумента
        Owner = "_Mutation",                                                                                                                              // Точка подключения аргумента
        Fields = new[] { "deleteRefFileEds" },                                                                                                            // Поле(я), к которым подключается аргумент
        UserDataKey = "removeRefFileEds"                                                                                                                  // Пользовательский ключ аргумента
      });
      // useDeletedNumbers attaches to three delete fields from three record families: deletePrjRc,
      // deleteDocRc and deleteDossier. It is the only argument on deleteDossier. On deletePrjRc it
      // sits alongside deleteVersion, and on deleteDocRc alongside rcDeleteSpecMode and rcInReg.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentUseDeletedNumbers),                                                                                           // Тип аргумента
        Name = "useDeletedNumbers",                                                                                                                       // Имя аргумента
        Description = @"Использовать номера удаляемых РКПД, РК и досье",                                                                                  // Описание аргумента
        Owner = "_Mutation",                                                                                                                              // Точка подключения аргумента
        Fields = new[] { "deletePrjRc", "deleteDocRc", "deleteDossier" },                                                                                 // Поле(я), к которым подключается аргумент
        UserDataKey = "useDeletedNumbers"                                                                                                                 // Пользовательский ключ аргумента
      });
      // deleteVersion targets deletePrjRc only. Together with useDeletedNumbers, this gives
      // deletePrjRc two custom arguments, each with its own type and key.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentDeleteVersion),                                                                                               // Тип аргумента
        Name = "deleteVersion",                                                                                                                           // Имя аргумента
        Description = @"Удаляемый проект документа должен быть версией",                                                                                  // Описание аргумента
        Owner = "_Mutation",                                                                                                                              // Точка подключения аргумента
        Fields = new[] { "deletePrjRc" },                                                                                                                 // Поле(я), к которым подключается аргумент
        UserDataKey = "deleteVersion"                                                                                                                     // Пользовательский ключ аргумента
      });
      // skipMandatoryRules covers create and update for both PrjRc and DocRc, a symmetric
      // four-field list. It is the only argument here present on all four of those fields. Any
      // mode that must behave the same on every create and update of both record kinds follows
      // this shape.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentSkipMandatoryRules),                                                                                          // Тип аргумента
        Name = "skipMandatoryRules",                                                                                                                      // Имя аргумента
        Description = @"Не проверять определенные правила.",                                                                                             // Описание аргумента
        Owner = "_Mutation",                                                                                                                              // Точка подключения аргумента
        Fields = new[] { "createPrjRc", "updatePrjRc", "createDocRc", "updateDocRc" },                                                                    // Поле(я), к которым подключается аргумент
        UserDataKey = "skipMandatoryRules"                                                                                                                // Пользовательский ключ аргумента
      });
      // departmentCabinet is update-only, on updateDepartment. departmentCascadeDates, registered
      // next, covers both createDepartment and updateDepartment. A new department therefore
      // receives only the cascade-dates argument.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentDepartmentCabinet),                                                                                            // Тип аргумента
        Name = "departmentCabinet",                                                                                                                        // Имя аргумента
        Description = @"Действия при изменении кабинета",                                                                                                  // Описание аргумента
        Owner = "_Mutation",                                                                                                                               // Точка подключения аргумента
        Fields = new[] { "updateDepartment" },                                                                                                             // Поле(я), к которым подключается аргумент
        UserDataKey = "departmentCabinet"                                                                                                                  // Пользовательский ключ аргумента
      });
      // departmentCascadeDates attaches to both department create and update. This makes
      // createDepartment's only custom argument in this method, while updateDepartment also takes
      // departmentCabinet.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentDepartmentCascadeDates),                                                                                       // Тип аргумента
        Name = "departmentCascadeDates",                                                                                                                   // Имя аргумента
        Description = @"Обновить даты при добавлении или изменении",                                                                                       // Описание аргумента
        Owner = "_Mutation",                                                                                                                               // Точка подключения аргумента
        Fields = new[] { "createDepartment", "updateDepartment" },                                                                                         // Поле(я), к которым подключается аргумент
        UserDataKey = "departmentCascadeDates"                                                                                                             // Пользовательский ключ аргумента
      });
      // tempRcFileInfo attaches to createTempRc and updateTempRc. Both fields also receive
      // copyRefFilesFromBuffer, so each TempRc mutation can carry two custom arguments.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentTempRcFileInfo),                                                                                               // Тип аргумента
        Name = "tempRcFileInfo",                                                                                                                           // Имя аргумента
        Description = @"Информация о группе документов и типе файлов для привязки",                                                                        // Описание аргумента
        Owner = "_Mutation",                                                                                                                               // Точка подключения аргумента
        Fields = new[] { "createTempRc", "updateTempRc" },                                                                                                 // Поле(я), к которым подключается аргумент
        UserDataKey = "tempRcFileInfo"                                                                                                                     // Пользовательский ключ аргумента
      });
      // docgroupClCascade is the only custom argument in this method on createDocgroupCl and
      // updateDocgroupCl. It covers both operations with one fresh two-element array.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentDocgroupClCascade),                                                                                            // Тип аргумента
        Name = "docgroupClCascade",                                                                                                                        // Имя аргумента
        Description = @"Обновить поля при добавлении или изменении",                                                                                       // Описание аргумента
        Owner = "_Mutation",                                                                                                                               // Точка подключения аргумента
        Fields = new[] { "createDocgroupCl", "updateDocgroupCl" },                                                                                         // Поле(я), к которым подключается аргумент
        UserDataKey = "docgroupClCascade"                                                                                                                  // Пользовательский ключ аргумента
      });
      // deleteChildren mixes a delete field, deleteResolution, with an update field, updateDocRc.
      // It is the only argument on deleteResolution. On updateDocRc it is one of six, alongside
      // the RC mode arguments.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentDeleteChildren),                                                                                               // Тип аргумента
        Name = "deleteChildren",                                                                                                                           // Имя аргумента
        Description = @"Удалить дочерние поручения",                                                                                                       // Описание аргумента
        Owner = "_Mutation",                                                                                                                               // Точка подключения аргумента
        Fields = new[] { "deleteResolution", "updateDocRc" },                                                                                              // Поле(я), к которым подключается аргумент
        UserDataKey = "deleteChildren"                                                                                                                     // Пользовательский ключ аргумента
      });
      // sendRegisterIfAutoRegPrj covers createPrjRc and updatePrjRc. Both fields also take
      // skipMandatoryRules. Apart from skipMandatoryRules, this is the only argument in the method
      // attached to both of them.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentSendRegisterIfAutoRegPrj),                                                                                     // Тип аргумента
        Name = "sendRegisterIfAutoRegPrj",                                                                                                                 // Имя аргумента
        Description = @"Отправить на регистрацию",                                                                                                         // Описание аргумента
        Owner = "_Mutation",                                                                                                                               // Точка подключения аргумента
        Fields = new[] { "createPrjRc", "updatePrjRc" },                                                                                                   // Поле(я), к которым подключается аргумент
        UserDataKey = "sendRegisterIfAutoRegPrj"                                                                                                           // Пользовательский ключ аргумента
      });
      // copyRefFilesFromBuffer reaches five fields across TempRc, PrjRc and PrjVisaSign. For PrjRc
      // it lists only updatePrjRc and not createPrjRc, so a new PrjRc cannot take this argument.
      // That differs from subscribeToFileChanges, which does include createPrjRc.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentCopyRefFilesFromBuffer),                                                                                       // Тип аргумента
        Name = "copyRefFilesFromBuffer",                                                                                                                   // Имя аргумента
        Description = @"Скопировать файлы из буфера",                                                                                                      // Описание аргумента
        Owner = "_Mutation",                                                                                                                               // Точка подключения аргумента
        Fields = new[] { "createTempRc", "updateTempRc", "updatePrjRc", "createPrjVisaSign", "updatePrjVisaSign" },                                       // Поле(я), к которым подключается аргумент
        UserDataKey = "copyRefFilesFromBuffer"                                                                                                             // Пользовательский ключ аргумента
      });
      // refFileType uses the built-in long as its ArgumentType instead of a CustomArgument class,
      // and it sets no Owner, unlike the "_Mutation" entries. Its UserDataKey is a dotted string
      // that differs from Name. Its twelve fields are three families (RefFile, RefFileEds,
      // RefFileAccess), each with a get, list, Pg and Cr variant: 3 × 4 = 12.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
         ArgumentType = typeof(long),                                                         // Тип аргумента
         Name = "refFileType",                                                                // Имя аргумента
         Description = @"Данные о владельце.",                                                // Описание аргумента
         Fields = new[] { "getRefFile", "refFiles", "refFilesPg", "refFilesCr", "getRefFileEds", 
           "refFileEds", "refFileEdsPg", "refFileEdsCr", "getRefFileAccess", "refFileAccesses",
           "refFileAccessesPg", "refFileAccessesCr" },                                        // Поле(я), к которым подключается аргумент
         UserDataKey = "Briraria.Delo.RefFile.RefFileType.UserDataKey"                            // Пользовательский ключ аргумента
      });
      // refFileTypeName pairs with refFileType: it uses the same description and the same twelve
      // field names, with string instead of long as the value type. The list is a separate array
      // literal, not shared with the one above. A field added to one list is not added to the
      // other, so the two lists must be edited together to keep the pair aligned.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(string),                                                        // Тип аргумента
        Name = "refFileTypeName",                                                             // Имя аргумента
        Description = @"Данные о владельце.",                                                 // Описание аргумента
        Fields = new[] { "getRefFile", "refFiles", "refFilesPg", "refFilesCr", "getRefFileEds", 
          "refFileEds", "refFileEdsPg", "refFileEdsCr", "getRefFileAccess", "refFileAccesses",
          "refFileAccessesPg", "refFileAccessesCr" },                                        // Поле(я), к которым подключается аргумент
        UserDataKey = "Briraria.Delo.RefFile.RefFileTypeName.UserDataKey"                         // Пользовательский ключ аргумента
      });
      // subscribeToFileChanges attaches to createPrjVisaSign, updatePrjVisaSign and createPrjRc,
      // but not to updatePrjRc. It covers both operations on PrjVisaSign and only creation on
      // PrjRc.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentSubscribeToFileChanges),                                                                                       // Тип аргумента
        Name = "subscribeToFileChanges",                                                                                                                   // Имя аргумента
        Description = @"Подписаться на уведомления об изменении файлов РКПД",                                                                              // Описание аргумента
        Owner = "_Mutation",                                                                                                                               // Точка подключения аргумента
        Fields = new[] { "createPrjVisaSign", "updatePrjVisaSign", "createPrjRc" },                                                                       // Поле(я), к которым подключается аргумент
        UserDataKey = "subscribeToFileChanges"                                                                                                             // Пользовательский ключ аргумента
      });
      
      // signFiles is update-only: updatePrjRc and updatePrjVisaSign. Neither createPrjRc nor
      // createPrjVisaSign receives it. updatePrjVisaSign ends up with four custom arguments here:
      // removeFromCabinet, copyRefFilesFromBuffer, subscribeToFileChanges and signFiles.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentSignFiles),                                                                       // Тип аргумента
        Name = "signFiles",                                                                                                       // Имя аргумента
        Description = @"Подписать файлы электронной подписью",                                                                     // Описание аргумента
        Owner = "_Mutation",                                                                                                      // Точка подключения аргумента
        Fields = new[] { "updatePrjRc", "updatePrjVisaSign" },                                                         // Поле(я), к которым подключается аргумент
        UserDataKey = "signFiles"                                                                                          // Пользовательский ключ аргумента
      });
      // registerFromBufMessage is creation-only: createDocRc and createPrjRc. Its fields mirror
      // registerDocFromPrj's in part: both include createDocRc, but this one adds createPrjRc
      // where registerDocFromPrj has updatePrjRc.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {
        ArgumentType = typeof(CustomArgumentRegisterFromBufMessage),                          // Тип аргумента
        Name = "registerFromBufMessage",                                                      // Имя аргумента
        Description = @"Регистрация из сообщения",                                            // Описание аргумента
        Owner = "_Mutation",                                                                  // Точка подключения аргумента
        Fields = new[] { "createDocRc", "createPrjRc" },                                      // Поле(я), к которым подключается аргумент
        UserDataKey = "registerFromBufMessage"                                                // Пользовательский ключ аргумента
      });      
      // journalOpisDel is the last registration and the only argument on deleteJournal. On
      // updateJournal it joins printReestr2Journal. Its own argument type keeps it separate from
      // the other journal argument.
      services.AddGraphQLCustomArguments(new CustomArgumentInfo
      {                   
        ArgumentType = typeof(CustomArgumentJournalOpisDel),                                  // Тип аргумента
        Name = "journalOpisDel",                                                              // Имя аргумента
        Description = @"Изменение журнал списание в дело в режиме описи",                     // Описание аргумента
        Owner = "_Mutation",                                                                  // Точка подключения аргумента
        Fields = new[] { "updateJournal", "deleteJournal" },                                  // Поле(я), к которым подключается аргумент
        UserDataKey = "journalOpisDel"                                                        // Пользовательский ключ аргумента
      });

      #endregion

      #endregion
    }

    #region Поля для аргументов

    /// <summary>
    /// Eight update field names shared by the classifJoin registration, assigned to its Fields by
    /// reference. As a static readonly field, it is initialised before the method can read it, so
    /// its place at the end of the class does not matter. readonly fixes only the reference, not
    /// the elements. The trailing comma after the last entry is legal in a C# array initializer.
    /// </summary>
    private static readonly string[] _classifJoinFields = 
    {
      "updateCitizen",
      "updateContact",
      "updateOrganizCl",
      "updateRegionCl",
      "updateResprjPriorityCl",
      "updateRubricCl",
      "updateStatusExecCl",
      "updateStatusReplyCl",
    };

    #endregion
  }
}
