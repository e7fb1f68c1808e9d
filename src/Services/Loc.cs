/*
 * Provides the program's user-visible text in one of the languages listed in Languages, and
 * switches between them at runtime through Set. It uses two independent tables. Strings is indexed
 * by a stable key, and at type initialisation it is regrouped once into Map (locale, then key), so
 * T needs just two lookups. TxMaps is indexed by locale and then by the exact English sentence,
 * and serves Tx and Tf. Every lookup falls back to the English text the caller passes in, so a
 * missing locale or entry shows English instead of failing. Set updates Current and then raises
 * Changed, which tells views to fetch their text again.
 */
namespace Aether.Services;

/// <summary>
/// All visible text, in the languages this program speaks.
///
/// Static labels are looked up by a stable key with T(); free-form runtime strings are looked up
/// by their English text with Tx() and Tf(). A missing entry simply shows the English text.
/// </summary>
public static class Loc
{
    /// <summary>
    /// Raised by Set only when Current actually changes, and only after the new value is stored, so
    /// a handler that calls T, Tx or Tf already gets the new language. It is invoked synchronously
    /// on whatever thread called Set. Because the event is static, every subscribed handler, and
    /// the object it belongs to, stays referenced until it is removed with -=. A Set call that is
    /// rejected, or that repeats the current code, raises nothing.
    /// </summary>
    public static event Action? Changed;

    /// <summary>
    /// The active locale code, which starts as "en". Only Set writes it, and Set stores only "en"
    /// or a code that appears as a language in at least one Strings entry, so T can use it directly
    /// as a Map key. "en" is a special case: T skips all lookups for it, and Tx finds no TxMaps
    /// block for it, so callers get their English arguments back unchanged.
    /// </summary>
    public static string Current { get; private set; } = "en";

    /// <summary>
    /// Code and native-name pairs in display order, with each language written in its own script.
    /// Every code other than "en" appears in the nav.home entry of Strings, so Set accepts each
    /// code in this array. Adding a language here is not enough on its own. Set rejects a code that
    /// no Strings entry translates, and Tx and Tf stay in English for any code that has no block in
    /// TxMaps; in the tables shown, only "sl" has one.
    /// </summary>
    public static readonly (string Code, string Native)[] Languages =
    {
        ("en", "English"),
        ("sl", "Slovenščina"),
        ("de", "Deutsch"),
        ("it", "Italiano"),
        ("fr", "Français"),
        ("es", "Español"),
        ("pt", "Português"),
        ("hr", "Hrvatski"),
        ("sr", "Српски"),
        ("ru", "Русский"),
        ("pl", "Polski"),
        ("nl", "Nederlands"),
        ("tr", "Türkçe"),
        ("zh", "中文"),
        ("ja", "日本語")
    };

    // Translations by key. Keys are stable identifiers, not English sentences.
    private static readonly Dictionary<string, Dictionary<string, string>> Strings = new()
    {
        ["nav.home"] = new() { ["sl"] = "Domov", ["de"] = "Start", ["it"] = "Home", ["fr"] = "Accueil", ["es"] = "Inicio", ["pt"] = "Início", ["hr"] = "Početna", ["sr"] = "Почетна", ["ru"] = "Главная", ["pl"] = "Start", ["nl"] = "Start", ["tr"] = "Ana Sayfa", ["zh"] = "主页", ["ja"] = "ホーム" },
        ["nav.backup"] = new() { ["sl"] = "Varnostna kopija", ["de"] = "Sichern", ["it"] = "Backup", ["fr"] = "Sauvegarder", ["es"] = "Copia de seguridad", ["pt"] = "Cópia de segurança", ["hr"] = "Sigurnosna kopija", ["sr"] = "Резервна копија", ["ru"] = "Резервная копия", ["pl"] = "Kopia zapasowa", ["nl"] = "Back-up", ["tr"] = "Yedekle", ["zh"] = "备份", ["ja"] = "バックアップ" },
        ["nav.restore"] = new() { ["sl"] = "Obnovitev", ["de"] = "Wiederherstellen", ["it"] = "Ripristina", ["fr"] = "Restaurer", ["es"] = "Restaurar", ["pt"] = "Restaurar", ["hr"] = "Vraćanje", ["sr"] = "Враћање", ["ru"] = "Восстановить", ["pl"] = "Przywróć", ["nl"] = "Herstellen", ["tr"] = "Geri Yükle", ["zh"] = "还原", ["ja"] = "復元" },
        ["nav.clone"] = new() { ["sl"] = "Kloniraj disk", ["de"] = "Datenträger klonen", ["it"] = "Clona disco", ["fr"] = "Cloner un disque", ["es"] = "Clonar disco", ["pt"] = "Clonar disco", ["hr"] = "Kloniraj disk", ["sr"] = "Клонирај диск", ["ru"] = "Клонировать диск", ["pl"] = "Klonuj dysk", ["nl"] = "Schijf klonen", ["tr"] = "Diski Klonla", ["zh"] = "克隆磁盘", ["ja"] = "ディスクの複製" },
        ["nav.files"] = new() { ["sl"] = "Varnostna kopija datotek", ["de"] = "Dateien sichern", ["it"] = "Backup file", ["fr"] = "Sauvegarder des fichiers", ["es"] = "Copia de archivos", ["pt"] = "Cópia de ficheiros", ["hr"] = "Sigurnosna kopija datoteka", ["sr"] = "Резервна копија датотека", ["ru"] = "Резервная копия файлов", ["pl"] = "Kopia plików", ["nl"] = "Bestanden back-uppen", ["tr"] = "Dosyaları Yedekle", ["zh"] = "文件备份", ["ja"] = "ファイルのバックアップ" },
        ["nav.recover"] = new() { ["sl"] = "Obnovi podatke", ["de"] = "Daten wiederherstellen", ["it"] = "Recupera dati", ["fr"] = "Récupérer des données", ["es"] = "Recuperar datos", ["pt"] = "Recuperar dados", ["hr"] = "Oporavi podatke", ["sr"] = "Опорави податке", ["ru"] = "Восстановить данные", ["pl"] = "Odzyskaj dane", ["nl"] = "Gegevens herstellen", ["tr"] = "Veri Kurtar", ["zh"] = "恢复数据", ["ja"] = "データ復旧" },
        ["nav.rescue"] = new() { ["sl"] = "Reševalni medij", ["de"] = "Rettungsmedium", ["it"] = "Supporto di ripristino", ["fr"] = "Support de secours", ["es"] = "Medio de rescate", ["pt"] = "Mídia de resgate", ["hr"] = "Spasilački medij", ["sr"] = "Спасилачки медиј", ["ru"] = "Диск восстановления", ["pl"] = "Nośnik ratunkowy", ["nl"] = "Noodmedium", ["tr"] = "Kurtarma Ortamı", ["zh"] = "急救介质", ["ja"] = "レスキューメディア" },
        ["nav.security"] = new() { ["sl"] = "Iskanje zlonamerne kode", ["de"] = "Malware-Scan", ["it"] = "Scansione malware", ["fr"] = "Analyse antimalware", ["es"] = "Análisis de malware", ["pt"] = "Verificação de malware", ["hr"] = "Provjera zlonamjernog softvera", ["sr"] = "Провера злонамерног софтвера", ["ru"] = "Проверка на вирусы", ["pl"] = "Skan złośliwego oprogramowania", ["nl"] = "Malwarescan", ["tr"] = "Kötü Amaçlı Yazılım Taraması", ["zh"] = "恶意软件扫描", ["ja"] = "マルウェアスキャン" },
        ["security.scan_incomplete"] = new() { ["sl"] = "Pregled ni popoln. V poročilu preveri, kateri mehanizmi so bili preskočeni ali so odpovedali." },
        ["nav.automation"] = new() { ["sl"] = "Avtomatizacija", ["de"] = "Automatisierung", ["it"] = "Automazione", ["fr"] = "Automatisation", ["es"] = "Automatización", ["pt"] = "Automação", ["hr"] = "Automatizacija", ["sr"] = "Аутоматизација", ["ru"] = "Автоматизация", ["pl"] = "Automatyzacja", ["nl"] = "Automatisering", ["tr"] = "Otomasyon", ["zh"] = "自动化", ["ja"] = "自動化" },
        ["nav.tools"] = new() { ["sl"] = "Orodja", ["de"] = "Werkzeuge", ["it"] = "Strumenti", ["fr"] = "Outils", ["es"] = "Herramientas", ["pt"] = "Ferramentas", ["hr"] = "Alati", ["sr"] = "Алати", ["ru"] = "Инструменты", ["pl"] = "Narzędzia", ["nl"] = "Hulpmiddelen", ["tr"] = "Araçlar", ["zh"] = "工具", ["ja"] = "ツール" },
        ["nav.activity"] = new() { ["sl"] = "Dejavnost", ["de"] = "Aktivität", ["it"] = "Attività", ["fr"] = "Activité", ["es"] = "Actividad", ["pt"] = "Atividade", ["hr"] = "Aktivnost", ["sr"] = "Активност", ["ru"] = "Активность", ["pl"] = "Aktywność", ["nl"] = "Activiteit", ["tr"] = "Etkinlik", ["zh"] = "活动", ["ja"] = "アクティビティ" },
        ["nav.help"] = new() { ["sl"] = "Pomoč", ["de"] = "Hilfe", ["it"] = "Aiuto", ["fr"] = "Aide", ["es"] = "Ayuda", ["pt"] = "Ajuda", ["hr"] = "Pomoć", ["sr"] = "Помоћ", ["ru"] = "Справка", ["pl"] = "Pomoc", ["nl"] = "Help", ["tr"] = "Yardım", ["zh"] = "帮助", ["ja"] = "ヘルプ" },
        ["nav.settings"] = new() { ["sl"] = "Nastavitve", ["de"] = "Einstellungen", ["it"] = "Impostazioni", ["fr"] = "Paramètres", ["es"] = "Configuración", ["pt"] = "Definições", ["hr"] = "Postavke", ["sr"] = "Подешавања", ["ru"] = "Настройки", ["pl"] = "Ustawienia", ["nl"] = "Instellingen", ["tr"] = "Ayarlar", ["zh"] = "设置", ["ja"] = "設定" },
        ["nav.group.protect"] = new() { ["sl"] = "ZAŠČITA", ["de"] = "SCHÜTZEN", ["it"] = "PROTEZIONE", ["fr"] = "PROTECTION", ["es"] = "PROTEGER", ["pt"] = "PROTEGER", ["hr"] = "ZAŠTITA", ["sr"] = "ЗАШТИТА", ["ru"] = "ЗАЩИТА", ["pl"] = "OCHRONA", ["nl"] = "BESCHERMEN", ["tr"] = "KORUMA", ["zh"] = "保护", ["ja"] = "保護" },
        ["nav.group.recover"] = new() { ["sl"] = "OBNOVITEV", ["de"] = "WIEDERHERSTELLEN", ["it"] = "RECUPERO", ["fr"] = "RÉCUPÉRATION", ["es"] = "RECUPERAR", ["pt"] = "RECUPERAR", ["hr"] = "OPORAVAK", ["sr"] = "ОПОРАВАК", ["ru"] = "ВОССТАНОВЛЕНИЕ", ["pl"] = "ODZYSKIWANIE", ["nl"] = "HERSTEL", ["tr"] = "KURTARMA", ["zh"] = "恢复", ["ja"] = "復旧" },
        ["nav.group.rescue"] = new() { ["sl"] = "REŠEVALNI MEDIJ", ["de"] = "RETTUNGSMEDIEN", ["it"] = "SUPPORTO DI SOCCORSO", ["fr"] = "SUPPORT DE SECOURS", ["es"] = "MEDIO DE RESCATE", ["pt"] = "MÍDIA DE RESGATE", ["hr"] = "SPASILAČKI MEDIJ", ["sr"] = "СПАСИЛАЧКИ МЕДИЈ", ["ru"] = "АВАРИЙНЫЙ НОСИТЕЛЬ", ["pl"] = "NOŚNIK RATUNKOWY", ["nl"] = "NOODMEDIUM", ["tr"] = "KURTARMA MEDYASI", ["zh"] = "救援介质", ["ja"] = "レスキューメディア" },
        ["nav.group.security"] = new() { ["sl"] = "VARNOST", ["de"] = "SICHERHEIT", ["it"] = "SICUREZZA", ["fr"] = "SÉCURITÉ", ["es"] = "SEGURIDAD", ["pt"] = "SEGURANÇA", ["hr"] = "SIGURNOST", ["sr"] = "БЕЗБЕДНОСТ", ["ru"] = "БЕЗОПАСНОСТЬ", ["pl"] = "BEZPIECZEŃSTWO", ["nl"] = "BEVEILIGING", ["tr"] = "GÜVENLİK", ["zh"] = "安全", ["ja"] = "セキュリティ" },
        ["nav.group.manage"] = new() { ["sl"] = "UPRAVLJANJE", ["de"] = "VERWALTEN", ["it"] = "GESTIONE", ["fr"] = "GESTION", ["es"] = "ADMINISTRAR", ["pt"] = "GESTÃO", ["hr"] = "UPRAVLJANJE", ["sr"] = "УПРАВЉАЊЕ", ["ru"] = "УПРАВЛЕНИЕ", ["pl"] = "ZARZĄDZANIE", ["nl"] = "BEHEREN", ["tr"] = "YÖNETİM", ["zh"] = "管理", ["ja"] = "管理" },
        ["cmd.button"] = new() { ["sl"] = "Išči strani", ["de"] = "Seiten suchen", ["it"] = "Cerca pagine", ["fr"] = "Rechercher des pages", ["es"] = "Buscar páginas", ["pt"] = "Pesquisar páginas", ["hr"] = "Pretraži stranice", ["sr"] = "Претражи странице", ["ru"] = "Поиск страниц", ["pl"] = "Szukaj stron", ["nl"] = "Pagina's zoeken", ["tr"] = "Sayfaları ara", ["zh"] = "搜索页面", ["ja"] = "ページを検索" },
        ["cmd.title"] = new() { ["sl"] = "Odpri stran", ["de"] = "Seite öffnen", ["it"] = "Apri una pagina", ["fr"] = "Ouvrir une page", ["es"] = "Abrir una página", ["pt"] = "Abrir uma página", ["hr"] = "Otvori stranicu", ["sr"] = "Отвори страницу", ["ru"] = "Открыть страницу", ["pl"] = "Otwórz stronę", ["nl"] = "Pagina openen", ["tr"] = "Sayfa aç", ["zh"] = "打开页面", ["ja"] = "ページを開く" },
        ["cmd.search"] = new() { ["sl"] = "Išči strani", ["de"] = "Seiten suchen", ["it"] = "Cerca pagine", ["fr"] = "Rechercher des pages", ["es"] = "Buscar páginas", ["pt"] = "Pesquisar páginas", ["hr"] = "Pretraži stranice", ["sr"] = "Претражи странице", ["ru"] = "Поиск страниц", ["pl"] = "Szukaj stron", ["nl"] = "Pagina's zoeken", ["tr"] = "Sayfaları ara", ["zh"] = "搜索页面", ["ja"] = "ページを検索" },
        ["cmd.empty"] = new() { ["sl"] = "Ni ustreznih strani", ["de"] = "Keine passenden Seiten", ["it"] = "Nessuna pagina trovata", ["fr"] = "Aucune page correspondante", ["es"] = "No hay páginas coincidentes", ["pt"] = "Nenhuma página correspondente", ["hr"] = "Nema odgovarajućih stranica", ["sr"] = "Нема одговарајућих страница", ["ru"] = "Подходящие страницы не найдены", ["pl"] = "Brak pasujących stron", ["nl"] = "Geen overeenkomende pagina's", ["tr"] = "Eşleşen sayfa yok", ["zh"] = "没有匹配的页面", ["ja"] = "一致するページはありません" },
        ["cmd.hint"] = new() { ["sl"] = "↑ ↓ za premik · Enter za odpiranje · Esc za zapiranje", ["de"] = "↑ ↓ bewegen · Enter öffnen · Esc schließen", ["it"] = "↑ ↓ per spostarsi · Invio per aprire · Esc per chiudere", ["fr"] = "↑ ↓ pour parcourir · Entrée pour ouvrir · Échap pour fermer", ["es"] = "↑ ↓ para moverse · Intro para abrir · Esc para cerrar", ["pt"] = "↑ ↓ para mover · Enter para abrir · Esc para fechar", ["hr"] = "↑ ↓ za kretanje · Enter za otvaranje · Esc za zatvaranje", ["sr"] = "↑ ↓ за кретање · Enter за отварање · Esc за затварање", ["ru"] = "↑ ↓ перемещение · Enter открыть · Esc закрыть", ["pl"] = "↑ ↓ wybór · Enter otwórz · Esc zamknij", ["nl"] = "↑ ↓ bladeren · Enter openen · Esc sluiten", ["tr"] = "↑ ↓ gezin · Enter aç · Esc kapat", ["zh"] = "↑ ↓ 移动 · Enter 打开 · Esc 关闭", ["ja"] = "↑ ↓ 移動 · Enterで開く · Escで閉じる" },
        ["home.title"] = new() { ["sl"] = "Domov", ["de"] = "Start", ["it"] = "Home", ["fr"] = "Accueil", ["es"] = "Inicio", ["pt"] = "Início", ["hr"] = "Početna", ["sr"] = "Почетна", ["ru"] = "Главная", ["pl"] = "Start", ["nl"] = "Start", ["tr"] = "Ana Sayfa", ["zh"] = "主页", ["ja"] = "ホーム" },
        ["home.subtitle"] = new() { ["sl"] = "Kaj ima ta računalnik in kaj je zaščiteno.", ["de"] = "Was dieser PC hat und was geschützt ist.", ["it"] = "Cosa ha questo PC e cosa è protetto.", ["fr"] = "Ce que ce PC possède et ce qui est protégé.", ["es"] = "Lo que tiene este PC y lo que está protegido.", ["pt"] = "O que este PC tem e o que está protegido.", ["hr"] = "Što ovo računalo ima i što je zaštićeno.", ["sr"] = "Шта овај рачунар има и шта је заштићено.", ["ru"] = "Что есть на этом ПК и что защищено.", ["pl"] = "Co ma ten komputer i co jest chronione.", ["nl"] = "Wat deze pc heeft en wat beschermd is.", ["tr"] = "Bu bilgisayarda ne var ve ne korunuyor.", ["zh"] = "这台电脑有什么，什么受到保护。", ["ja"] = "このPCの構成と保護状況。" },
        ["home.protectAuto"] = new() { ["sl"] = "Samodejno zaščiti ta računalnik", ["de"] = "Diesen PC automatisch schützen", ["it"] = "Proteggi automaticamente questo PC", ["fr"] = "Protéger automatiquement ce PC", ["es"] = "Proteger este PC automáticamente", ["pt"] = "Proteger este PC automaticamente", ["hr"] = "Automatski zaštiti ovo računalo", ["sr"] = "Аутоматски заштити овај рачунар", ["ru"] = "Автоматически защитить этот ПК", ["pl"] = "Automatycznie chroń ten komputer", ["nl"] = "Deze pc automatisch beschermen", ["tr"] = "Bu bilgisayarı otomatik koru", ["zh"] = "自动保护这台电脑", ["ja"] = "このPCを自動的に保護" },
        ["backup.title"] = new() { ["sl"] = "Varnostna kopija", ["de"] = "Sicherung", ["it"] = "Backup", ["fr"] = "Sauvegarde", ["es"] = "Copia de seguridad", ["pt"] = "Cópia de segurança", ["hr"] = "Sigurnosna kopija", ["sr"] = "Резервна копија", ["ru"] = "Резервное копирование", ["pl"] = "Kopia zapasowa", ["nl"] = "Back-up", ["tr"] = "Yedekleme", ["zh"] = "备份", ["ja"] = "バックアップ" },
        ["restore.title"] = new() { ["sl"] = "Obnovitev", ["de"] = "Wiederherstellung", ["it"] = "Ripristino", ["fr"] = "Restauration", ["es"] = "Restauración", ["pt"] = "Restauração", ["hr"] = "Vraćanje", ["sr"] = "Враћање", ["ru"] = "Восстановление", ["pl"] = "Przywracanie", ["nl"] = "Herstellen", ["tr"] = "Geri Yükleme", ["zh"] = "还原", ["ja"] = "復元" },
        ["btn.next"] = new() { ["sl"] = "Naprej", ["de"] = "Weiter", ["it"] = "Avanti", ["fr"] = "Suivant", ["es"] = "Siguiente", ["pt"] = "Seguinte", ["hr"] = "Dalje", ["sr"] = "Даље", ["ru"] = "Далее", ["pl"] = "Dalej", ["nl"] = "Volgende", ["tr"] = "İleri", ["zh"] = "下一步", ["ja"] = "次へ" },
        ["btn.back"] = new() { ["sl"] = "Nazaj", ["de"] = "Zurück", ["it"] = "Indietro", ["fr"] = "Précédent", ["es"] = "Atrás", ["pt"] = "Anterior", ["hr"] = "Natrag", ["sr"] = "Назад", ["ru"] = "Назад", ["pl"] = "Wstecz", ["nl"] = "Terug", ["tr"] = "Geri", ["zh"] = "上一步", ["ja"] = "戻る" },
        ["btn.cancel"] = new() { ["sl"] = "Prekliči", ["de"] = "Abbrechen", ["it"] = "Annulla", ["fr"] = "Annuler", ["es"] = "Cancelar", ["pt"] = "Cancelar", ["hr"] = "Odustani", ["sr"] = "Откажи", ["ru"] = "Отмена", ["pl"] = "Anuluj", ["nl"] = "Annuleren", ["tr"] = "İptal", ["zh"] = "取消", ["ja"] = "キャンセル" },
        ["btn.close"] = new() { ["sl"] = "Zapri", ["de"] = "Schließen", ["it"] = "Chiudi", ["fr"] = "Fermer", ["es"] = "Cerrar", ["pt"] = "Fechar", ["hr"] = "Zatvori", ["sr"] = "Затвори", ["ru"] = "Закрыть", ["pl"] = "Zamknij", ["nl"] = "Sluiten", ["tr"] = "Kapat", ["zh"] = "关闭", ["ja"] = "閉じる" },
        ["settings.language"] = new() { ["sl"] = "Jezik", ["de"] = "Sprache", ["it"] = "Lingua", ["fr"] = "Langue", ["es"] = "Idioma", ["pt"] = "Idioma", ["hr"] = "Jezik", ["sr"] = "Језик", ["ru"] = "Язык", ["pl"] = "Język", ["nl"] = "Taal", ["tr"] = "Dil", ["zh"] = "语言", ["ja"] = "言語" },
        ["settings.theme"] = new() { ["sl"] = "Videz", ["de"] = "Erscheinungsbild", ["it"] = "Aspetto", ["fr"] = "Apparence", ["es"] = "Apariencia", ["pt"] = "Aparência", ["hr"] = "Izgled", ["sr"] = "Изглед", ["ru"] = "Оформление", ["pl"] = "Wygląd", ["nl"] = "Weergave", ["tr"] = "Görünüm", ["zh"] = "外观", ["ja"] = "外観" },
    };

    // Translations for free-form runtime strings, keyed by target locale, then by the English text.
    private static readonly Dictionary<string, Dictionary<string, string>> TxMaps = new()
    {
        ["sl"] = new() {
            ["     {0}   {1} of data ({2})"] = "     {0}   {1} podatkov ({2})",
            ["Password file (created below, or choose an existing one)"] = "Datoteka z geslom (ustvari spodaj ali izberi obstoječo)",
            ["Choose..."] = "Izberi ...",
            ["Create new..."] = "Ustvari novo ...",
            ["Create a password"] = "Ustvari geslo",
            ["This is saved as a plain text file - keep it as safe as the backup it unlocks."] = "To se shrani kot navadna besedilna datoteka - varuj jo tako kot varnostno kopijo, ki jo odklepa.",
            ["Password"] = "Geslo",
            ["Type it again"] = "Ponovi geslo",
            ["The two entries do not match."] = "Gesli se ne ujemata.",
            ["Type a password."] = "Vnesi geslo.",
            ["Save..."] = "Shrani ...",
            ["Could not save: {0}"] = "Ni bilo mogoče shraniti: {0}",
            ["Cancel"] = "Prekliči",
            ["Use the extra space on Disk {0}"] = "Izkoristi dodaten prostor na Disku {0}",
            ["Merge older backups into one file"] = "Združi starejše varnostne kopije v eno datoteko",
            ["If you use 'repeat automatically', each backup after the first only saves what changed - so it needs the older files too. This combines them all into one complete file that works on its own; you can then delete the older ones."] = "Če uporabljaš 'ponovi samodejno', vsaka kopija po prvi shrani samo spremembe - zato potrebuje tudi starejše datoteke. To jih vse združi v eno popolno datoteko, ki deluje samostojno; starejše lahko nato izbrišeš.",
            ["Delete old backups automatically"] = "Samodejno izbriši stare varnostne kopije",
            ["Deletes older backup files in a folder, but always keeps enough to go back to: the newest few days, one per week after that, one per month after that (change the numbers below). Never deletes a file a newer backup still needs."] = "Izbriše starejše varnostne kopije v mapi, a vedno obdrži dovolj, da se lahko vrneš nazaj: zadnjih nekaj dni, eno na teden potem, eno na mesec potem (številke spodaj lahko spremeniš). Nikoli ne izbriše datoteke, ki jo novejša kopija še potrebuje.",
            ["A running list of every backup this program has started: whether it finished, was verified, or failed, and why. Kept even if the program crashes mid-backup."] = "Seznam vseh varnostnih kopij, ki jih je ta program začel: ali so se končale, bile preverjene ali spodletele - in zakaj. Ohranjen tudi, če se program med kopiranjem sesuje.",
            ["Recommended"] = "Priporočeno",
            ["Selected"] = "Izbrano",
            ["Blue"] = "Modra",
            ["Purple"] = "Vijolična",
            ["Green"] = "Zelena",
            ["Orange"] = "Oranžna",
            ["Red"] = "Rdeča",
            ["Pink"] = "Roza",
            ["Quick actions"] = "Hitra dejanja",
            ["Start the most important protection tasks from one place."] = "Zaženi najpomembnejša opravila zaščite na enem mestu.",
            ["Restore safely"] = "Varno obnovi",
            ["Security scan"] = "Varnostni pregled",
            ["Open tools"] = "Odpri orodja",
            ["Windows security posture"] = "Varnostno stanje sistema Windows",
            ["Check posture"] = "Preveri stanje",
            ["Posture check started - watch it live under Activity."] = "Preverjanje stanja se je začelo - spremljaj v živo pod Dejavnost.",
            ["SystemGuard.ps1 is not available."] = "SystemGuard.ps1 ni na voljo.",
            ["Backup catalog"] = "Katalog varnostnih kopij",
            ["No catalog entries yet."] = "V katalogu še ni vnosov.",
            ["Refresh catalog"] = "Osveži katalog",
            ["An unfinished image with this name already exists. Choose another folder or try again."] = "Nedokončana slika s tem imenom že obstaja. Izberi drugo mapo ali poskusi znova.",
            ["Archive verification completed but the partial archive is missing."] = "Preverjanje arhiva je končano, a delna datoteka manjka.",
            ["That archive name already exists or is unfinished. Choose another destination."] = "To ime arhiva že obstaja ali je nedokončano. Izberi drug cilj.",
            ["The final archive name already exists; it was not overwritten."] = "Končno ime arhiva že obstaja; ni bilo prepisano.",
            ["The restore folder is not empty. Existing files may be overwritten. Continue?"] = "Mapa za obnovitev ni prazna. Obstoječe datoteke bodo morda prepisane. Nadaljuj?",
            ["Local crash-tolerant metadata for backup lifecycle, verification and failure state."] = "Lokalni, na sesutja odporni zapisi o življenjskem ciklu, preverjanju in napakah varnostnih kopij.",
            ["Read-only check of Secure Boot, HVCI, Defender, Firewall, BitLocker and WinRE. Unsupported values are reported as Unknown."] = "Preverjanje brez sprememb: Secure Boot, HVCI, Defender, požarni zid, BitLocker in WinRE. Nepodprte vrednosti so prikazane kot Neznano.",
            ["(already in the partition table)"] = "(je že v razpredelnici particij)",
            [", encrypted"] = ", šifrirano",
            [", incremental (needs its base image next to it)"] = ", prirastna (potrebuje osnovno sliko poleg sebe)",
            [".sga archive"] = "arhiv .sga",
            ["1  Choose the disk"] = "1  Izberi disk",
            ["1  The rescue system"] = "1  Reševalni sistem",
            ["2  Choose the USB stick"] = "2  Izberi USB ključek",
            ["2  What to do"] = "2  Kaj narediti",
            ["A whole folder (every file inside, any size)."] = "Cela mapa (vse datoteke v njej, poljubna velikost).",
            ["Accent colour"] = "Poudarjena barva",
            ["Active: this PC is backed up automatically."] = "Aktivno: ta računalnik se varnostno kopira samodejno.",
            ["Activity shows the task, the percentage, speed, time left, the place on the disk or the current file, and the live output."] = "Dejavnost prikaže opravilo, odstotek, hitrost, preostali čas, mesto na disku ali trenutno datoteko in izpis v živo.",
            ["Adds storage / network drivers to a restored Windows so it boots on different hardware."] = "Doda gonilnike za shrambo/omrežje obnovljenemu Windowsu, da se zažene na drugačni strojni opremi.",
            ["Also copy my disk images onto the same stick (so it is both the rescue system and the backup)"] = "Na isti ključek prekopiraj tudi moje slike diskov (tako je ključek hkrati reševalni sistem in varnostna kopija)",
            ["Also repeat this backup automatically (incremental images, a new full one every 4th run)"] = "To varnostno kopijo ponavljaj tudi samodejno (prirastne slike, nova polna vsak 4. zagon)",
            ["Automatic protection"] = "Samodejna zaščita",
            ["Automation sets up a weekly incremental backup with one click. It runs even when nobody is logged in."] = "Avtomatizacija z enim klikom nastavi tedensko prirastno varnostno kopijo. Teče tudi, ko nihče ni prijavljen.",
            ["Back up now"] = "Varnostno kopiraj zdaj",
            ["Back up saves a whole disk as one image file. Choose the disk, and the program picks a safe place on another drive."] = "Varnostna kopija shrani cel disk kot eno slikovno datoteko. Izberi disk, program pa izbere varno mesto na drugem disku.",
            ["Back up {0} now (recommended)"] = "Varnostno kopiraj {0} zdaj (priporočeno)",
            ["Backend"] = "Zaledje",
            ["Backups that run by themselves - even when nobody is logged in."] = "Varnostne kopije, ki tečejo same od sebe - tudi ko nihče ni prijavljen.",
            ["Browse..."] = "Prebrskaj ...",
            ["Build the ISO (needs the Windows ADK, takes a few minutes)"] = "Zgradi ISO (potrebuje Windows ADK, traja nekaj minut)",
            ["Build the rescue ISO"] = "Zgradi reševalni ISO",
            ["Cancel this task"] = "Prekliči to opravilo",
            ["Cannot use that destination: {0}"] = "Tega cilja ni mogoče uporabiti: {0}",
            ["Cannot use that folder: {0}"] = "Te mape ni mogoče uporabiti: {0}",
            ["Check the summary, then start. The progress and the exact place on the disk are shown live under Activity."] = "Preveri povzetek, nato začni. Napredek in natančno mesto na disku sta prikazana v živo pod Dejavnost.",
            ["Check, repair and tidy your backups."] = "Preveri, popravi in počisti svoje varnostne kopije.",
            ["Checks every block of a .rimg image against its recorded checksum (the whole chain for incremental images)."] = "Preveri vsak blok slike .rimg glede na njeno zabeleženo kontrolno vsoto (celotno verigo pri prirastnih slikah).",
            ["Checks running processes, start-up entries, services, drivers and the usual hiding places. Takes about a minute."] = "Preveri tekoče procese, zagonske vnose, storitve, gonilnike in običajna skrivališča. Traja približno minuto.",
            ["Choose a disk first."] = "Najprej izberi disk.",
            ["Choose a disk."] = "Izberi disk.",
            ["Choose a file or a folder that exists."] = "Izberi obstoječo datoteko ali mapo.",
            ["Choose a file..."] = "Izberi datoteko ...",
            ["Choose a folder on ANOTHER disk - saving onto the disk being recovered would overwrite what you want to keep."] = "Izberi mapo na DRUGEM disku - shranjevanje na disk, ki ga obnavljaš, bi prepisalo tisto, kar želiš obdržati.",
            ["Choose a folder on another disk."] = "Izberi mapo na drugem disku.",
            ["Choose a folder with more free space."] = "Izberi mapo z več prostega prostora.",
            ["Choose a folder..."] = "Izberi mapo ...",
            ["Choose a password file, or turn off encryption."] = "Izberi datoteko z geslom ali izklopi šifriranje.",
            ["Choose a valid .rimg image."] = "Izberi veljavno sliko .rimg.",
            ["Choose an existing folder."] = "Izberi obstoječo mapo.",
            ["Choose the .rimg image to write back. Incremental images need the images they are based on in the same folder."] = "Izberi sliko .rimg, ki jo želiš zapisati nazaj. Prirastne slike potrebujejo slike, na katerih temeljijo, v isti mapi.",
            ["Choose the .sga archive."] = "Izberi arhiv .sga.",
            ["Choose the USB stick."] = "Izberi USB ključek.",
            ["Choose the disk that receives the copy - the best fit is picked for you. It must not be the source and must be at least as large."] = "Izberi disk, ki prejme kopijo - najboljša izbira je izbrana zate. Ne sme biti vir in mora biti vsaj tako velik.",
            ["Choose the disk that receives the image - the best fit is picked for you. The system disk, read-only disks and disks that are too small are greyed out and say why."] = "Izberi disk, ki prejme sliko - najboljša izbira je izbrana zate. Sistemski disk, diski samo za branje in premajhni diski so posivljeni in pojasnjeno je zakaj.",
            ["Choose the disk to copy. Everything on it - partitions, boot data - is duplicated."] = "Izberi disk za kopiranje. Vse na njem - particije, zagonski podatki - se podvoji.",
            ["Choose the disk to save. Everything on it - Windows, programs, files - goes into one image file. Nothing on the disk is changed."] = "Izberi disk za shranjevanje. Vse na njem - Windows, programi, datoteke - gre v eno slikovno datoteko. Na disku se nič ne spremeni.",
            ["Choose the folder and a file filter."] = "Izberi mapo in filter datotek.",
            ["Choose the image file."] = "Izberi slikovno datoteko.",
            ["Choose the source disk."] = "Izberi izvorni disk.",
            ["Choose the source first."] = "Najprej izberi vir.",
            ["Choose the target disk."] = "Izberi ciljni disk.",
            ["Choose where to restore the files."] = "Izberi, kam obnoviti datoteke.",
            ["Choose where to save the archive."] = "Izberi, kam shraniti arhiv.",
            ["Choose where to save the image."] = "Izberi, kam shraniti sliko.",
            ["Chosen for you: the drive with the most free space that is not the disk being saved."] = "Izbrano zate: disk z največ prostega prostora, ki ni disk, ki ga shranjuješ.",
            ["Clear finished"] = "Počisti končano",
            ["Clone a disk"] = "Kloniraj disk",
            ["Clone copies partition by partition, so the second disk boots just like the first."] = "Kloniranje kopira particijo za particijo, tako da se drugi disk zažene enako kot prvi.",
            ["Cloning overwrites the target completely. Read what will be lost."] = "Kloniranje popolnoma prepiše cilj. Preberi, kaj bo izgubljeno.",
            ["Confirm"] = "Potrdi",
            ["Consolidate an incremental chain"] = "Združi prirastno verigo",
            ["Consolidate..."] = "Združi ...",
            ["Copy from"] = "Kopiraj iz",
            ["Copy one whole disk onto another, block for block."] = "Kopiraj cel disk na drugega, blok za blokom.",
            ["Copy to"] = "Kopiraj v",
            ["Create the automatic backup?\n\nDisk:  {0}\nSaved to:  {1}\nWhen:  every Sunday at 03:00 (incremental, a full image every 4th run)"] = "Ustvarim samodejno varnostno kopijo?\n\nDisk:  {0}\nShranjeno v:  {1}\nKdaj:  vsako nedeljo ob 03:00 (prirastno, polna slika vsak 4. zagon)",
            ["Dark"] = "Temna",
            ["Deep scan"] = "Globoki pregled",
            ["Delete old images"] = "Izbriši stare slike",
            ["Delete old images in "] = "Izbriši stare slike v ",
            ["Destination"] = "Cilj",
            ["Destination .sga file"] = "Ciljna datoteka .sga",
            ["Disk"] = "Disk",
            ["Disk image of {0}"] = "Slika diska velikosti {0}",
            ["Disk {0} has {1} that no partition uses."] = "Disk {0} ima {1}, ki jih ne uporablja nobena particija.",
            ["Disk {0} is set to read-only."] = "Disk {0} je nastavljen samo za branje.",
            ["Drive of the offline Windows (for example E:)"] = "Disk brez povezave z Windows (npr. E:)",
            ["EVERYTHING on it is erased. Only USB/SD sticks are listed."] = "VSE na njem bo izbrisano. Prikazani so samo USB/SD ključki.",
            ["Encrypt with a password"] = "Šifriraj z geslom",
            ["Enter the drive and choose the driver folder."] = "Vnesi disk in izberi mapo z gonilniki.",
            ["Every Sunday"] = "Vsako nedeljo",
            ["Every day"] = "Vsak dan",
            ["Everything on {0} will be DESTROYED:"] = "Vse na {0} bo UNIČENO:",
            ["Everything on {0} will be permanently erased and replaced with the rescue system.\n\nContinue?"] = "Vse na {0} bo trajno izbrisano in nadomeščeno z reševalnim sistemom.\n\nNadaljuj?",
            ["Everything that is running, waiting or finished - live."] = "Vse, kar teče, čaka ali je končano - v živo.",
            ["Everything the quick scan does plus every file in the system folders. Takes much longer; the current file is shown live under Activity."] = "Vse, kar naredi hitri pregled, plus vsaka datoteka v sistemskih mapah. Traja precej dlje; trenutna datoteka je prikazana v živo pod Dejavnost.",
            ["File filter"] = "Filter datotek",
            ["File or folder"] = "Datoteka ali mapa",
            ["Find lost partitions"] = "Najdi izgubljene particije",
            ["Find lost partitions looks for file systems that are no longer in the partition table. Recover files saves pictures, PDFs and Office files it finds anywhere on the disk into a folder on ANOTHER disk."] = "Najdi izgubljene particije poišče datotečne sisteme, ki jih ni več v razpredelnici particij. Obnovi datoteke shrani slike, PDF-je in Office datoteke, ki jih najde kjerkoli na disku, v mapo na DRUGEM disku.",
            ["Find partitions that disappeared and pull files off a damaged or overwritten disk."] = "Najdi particije, ki so izginile, in izvleci datoteke s poškodovanega ali prepisanega diska.",
            ["Folder"] = "Mapa",
            ["Folder with the drivers (.inf)"] = "Mapa z gonilniki (.inf)",
            ["Folder with the images"] = "Mapa s slikami",
            ["High-risk findings. Open the report now."] = "Visoko tvegane najdbe. Odpri poročilo zdaj.",
            ["History"] = "Zgodovina",
            ["I deleted files or a disk lost its partitions"] = "Izbrisal sem datoteke ali je disk izgubil particije",
            ["I think there is a virus"] = "Mislim, da je virus",
            ["I want a copy of a whole disk on another disk"] = "Želim kopijo celega diska na drugem disku",
            ["I want the backups to happen by themselves"] = "Želim, da se varnostne kopije zgodijo same od sebe",
            ["I want to back up my PC"] = "Želim varnostno kopirati svoj računalnik",
            ["Image"] = "Slika",
            ["Image file"] = "Slikovna datoteka",
            ["Images outside the policy will be PERMANENTLY deleted.\n\nRun Preview first if you have not seen the list. Continue?"] = "Slike zunaj politike bodo TRAJNO izbrisane.\n\nČe seznama še nisi videl, najprej zaženi predogled. Nadaljuj?",
            ["Inject drivers"] = "Vstavi gonilnike",
            ["Inject drivers into an offline Windows"] = "Vstavi gonilnike v Windows brez povezave",
            ["Is my backup really good?"] = "Je moja varnostna kopija res dobra?",
            ["Keep daily"] = "Obdrži dnevno",
            ["Last backup: {0} ({1} days ago)."] = "Zadnja varnostna kopija: {0} (pred {1} dnevi).",
            ["Light"] = "Svetla",
            ["Look and defaults."] = "Videz in privzete nastavitve.",
            ["Look for malware and rootkits, with a second opinion from signed rules."] = "Iskanje zlonamerne kode in rootkitov, z drugim mnenjem iz podpisanih pravil.",
            ["Make a USB stick that boots and can restore this PC, even if Windows will not start."] = "Ustvari USB ključek, ki se zažene in lahko obnovi ta računalnik, tudi če se Windows ne zažene.",
            ["Merges a chain of incremental images into one self-contained image, so old links can be deleted safely."] = "Združi verigo prirastnih slik v eno samostojno sliko, tako da je stare člene mogoče varno izbrisati.",
            ["My PC or a disk broke"] = "Moj računalnik ali disk se je pokvaril",
            ["Newest image of the chain"] = "Najnovejša slika verige",
            ["No USB stick found - plug one in."] = "Noben USB ključek ni najden - vstavi enega.",
            ["No disks found yet - open Home to refresh."] = "Diski še niso najdeni - odpri Domov za osvežitev.",
            ["No file system found."] = "Noben datotečni sistem ni najden.",
            ["No partitions"] = "Brez particij",
            ["No scheduled jobs."] = "Ni razporejenih opravil.",
            ["No successful backup has been made from this PC yet."] = "S tega računalnika še ni bila narejena uspešna varnostna kopija.",
            ["Not a valid .rimg image."] = "Ni veljavna slika .rimg.",
            ["Not built yet - press Build below, or Write will build it first automatically."] = "Še ni zgrajen - pritisni Zgradi spodaj, ali pa ga bo Zapiši zgradil samodejno.",
            ["Not set up yet: no automatic backup exists."] = "Še ni nastavljeno: samodejna varnostna kopija ne obstaja.",
            ["Nothing has run yet. Start a backup from Home."] = "Nič še ni teklo. Začni varnostno kopijo z Domov.",
            ["Nothing is running"] = "Nič ne teče",
            ["Backups, scans and restores appear here with progress and time left."] = "Varnostne kopije, pregledi in obnovitve se prikažejo tukaj z napredkom in preostalim časom.",
            ["system disk"] = "sistemski disk",
            ["system"] = "sistemski",
            ["Finished."] = "Končano.",
            ["Did not finish - see Activity for details."] = "Ni se končalo - podrobnosti so pod Dejavnost.",
            ["Write a saved image back onto a disk."] = "Zapiši shranjeno sliko nazaj na disk.",
            ["Restore now"] = "Obnovi zdaj",
            ["Clone now"] = "Kloniraj zdaj",
            ["{0} of this disk is not in any partition"] = "{0} tega diska ni v nobeni particiji",
            ["read-only"] = "samo za branje",
            ["Nothing suspicious found."] = "Nič sumljivega ni bilo najdeno.",
            ["Now at {0} of {1} on Disk {2}  -  inside {3}"] = "Trenutno pri {0} od {1} na Disku {2}  -  znotraj {3}",
            ["Now: "] = "Zdaj: ",
            ["One click: an incremental image of your Windows disk every Sunday at 03:00, saved on the drive with the most free space (not the system disk), a full image every 4th run, with a shadow copy so the running system is consistent."] = "En klik: prirastna slika tvojega Windows diska vsako nedeljo ob 03:00, shranjena na disku z največ prostega prostora (ne sistemskem disku), polna slika vsak 4. zagon, s senčno kopijo, da je tekoč sistem skladen.",
            ["One file, {0}."] = "Ena datoteka, {0}.",
            ["Open the report"] = "Odpri poročilo",
            ["Options"] = "Možnosti",
            ["Password file (only if encrypted)"] = "Datoteka z geslom (samo če je šifrirano)",
            ["Password file (only if it was encrypted)"] = "Datoteka z geslom (samo če je bilo šifrirano)",
            ["Password file (only if the image is encrypted)"] = "Datoteka z geslom (samo če je slika šifrirana)",
            ["Password file (used only when encryption is on)"] = "Datoteka z geslom (uporabljena samo, ko je šifriranje vklopljeno)",
            ["Password file of this encrypted image"] = "Datoteka z geslom te šifrirane slike",
            ["Pick a folder for the image. It should be on a DIFFERENT disk, so one failing drive cannot take the backup with it."] = "Izberi mapo za sliko. Naj bo na DRUGEM disku, tako da en odpovedan disk ne odnese tudi varnostne kopije.",
            ["Pick the images to copy onto the stick"] = "Izberi slike za kopiranje na ključek",
            ["Pick what you want to do - the buttons take you to the right place."] = "Izberi, kaj želiš narediti - gumbi te popeljejo na pravo mesto.",
            ["Preview (deletes nothing)"] = "Predogled (nič ne izbriše)",
            ["Preview retention in "] = "Predogled zadrževanja v ",
            ["Protection"] = "Zaščita",
            ["Queue"] = "Čakalna vrsta",
            ["Queue is empty."] = "Čakalna vrsta je prazna.",
            ["Quick scan"] = "Hitri pregled",
            ["Quick scan  (recommended)"] = "Hitri pregled  (priporočeno)",
            ["Read through a Volume Shadow Copy (includes files another program has open)"] = "Beri prek Volume Shadow Copy (vključi datoteke, ki jih ima odprte drug program)",
            ["Read-only disk."] = "Disk samo za branje.",
            ["Read-only disk. Unlock it first (Recover data > Unlock disk)."] = "Disk samo za branje. Najprej ga odkleni (Obnovi podatke > Odkleni disk).",
            ["Reading your disks..."] = "Berem tvoje diske ...",
            ["Refreshing disk details. Showing the last known layout."] = "Osvežujem podatke o diskih. Prikazana je zadnja znana postavitev.",
            ["Could not refresh disk details. Showing the last saved layout."] = "Podatkov o diskih ni bilo mogoče osvežiti. Prikazana je zadnja shranjena postavitev.",
            ["Could not read disk details from Windows. Check storage access, then try again."] = "Podatkov o diskih iz sistema Windows ni bilo mogoče prebrati. Preveri dostop do shrambe in poskusi znova.",
            ["Windows returned no disk details. Try again."] = "Windows ni vrnil podatkov o diskih. Poskusi znova.",
            ["Try again"] = "Poskusi znova",
            ["Ready: {0}  ({1})"] = "Pripravljeno: {0}  ({1})",
            ["Recover data finds lost partitions and pulls pictures, PDFs and Office files off the raw disk. Stop using the disk first."] = "Obnovi podatke najde izgubljene particije in izvleče slike, PDF-je in Office datoteke z neobdelanega diska. Najprej prenehaj uporabljati disk.",
            ["Recover files..."] = "Obnovi datoteke ...",
            ["Recovered: "] = "Obnovljeno: ",
            ["Recovering files from Disk {0} into {1} ..."] = "Obnavljanje datotek z Diska {0} v {1} ...",
            ["Recovery finished."] = "Obnova končana.",
            ["Remove"] = "Odstrani",
            ["Remove the scheduled job {0}?"] = "Odstrani razporejeno opravilo {0}?",
            ["Removes old images and keeps a sensible history. Bases of kept incremental images are never removed."] = "Odstrani stare slike in ohrani smiselno zgodovino. Osnove obdržanih prirastnih slik niso nikoli odstranjene.",
            ["Repeats:  no - one-off backup"] = "Ponavljanje:  ne - enkratna varnostna kopija",
            ["Repeats:  {0} at {1}, incremental"] = "Ponavljanje:  {0} ob {1}, prirastno",
            ["Restore a file backup"] = "Obnovi varnostno kopijo datotek",
            ["Restore into this folder"] = "Obnovi v to mapo",
            ["Restore writes an image back onto a new or repaired disk. Boot from a rescue USB if Windows will not start."] = "Obnovitev zapiše sliko nazaj na nov ali popravljen disk. Zaženi z reševalnega USB ključka, če se Windows ne zažene.",
            ["Restoring overwrites the target completely. Read what will be lost."] = "Obnovitev popolnoma prepiše cilj. Preberi, kaj bo izgubljeno.",
            ["Retention (keep daily / weekly / monthly)"] = "Zadrževanje (obdrži dnevno / tedensko / mesečno)",
            ["Review"] = "Pregled",
            ["Run now"] = "Zaženi zdaj",
            ["Save an exact image of a whole disk."] = "Shrani natančno sliko celega diska.",
            ["Save one file or a whole folder, without imaging the whole disk."] = "Shrani eno datoteko ali celo mapo, brez slikanja celega diska.",
            ["Save:  {0}  ({1}, {2} in use)"] = "Shrani:  {0}  ({1}, {2} v uporabi)",
            ["Saved in {0}"] = "Shranjeno v {0}",
            ["Scan a folder or a whole drive"] = "Preglej mapo ali cel disk",
            ["Scan finished."] = "Pregled končan.",
            ["Scan started - watch it live under Activity."] = "Pregled se je začel - spremljaj ga v živo pod Dejavnost.",
            ["Scan this folder"] = "Preglej to mapo",
            ["Scanning Disk {0} for file systems (read-only)..."] = "Preiskovanje Diska {0} za datotečne sisteme (samo branje) ...",
            ["Scanning and recovering files only read the disk - nothing is written to it."] = "Preiskovanje in obnavljanje datotek disk samo bereta - nič se ne zapiše nanj.",
            ["Scheduled jobs"] = "Razporejena opravila",
            ["Security scans processes, start-up entries and files and writes a report you can open."] = "Varnost preveri procese, zagonske vnose in datoteke ter zapiše poročilo, ki ga lahko odpreš.",
            ["Shadow copy: {0}     Verify afterwards: {1}"] = "Senčna kopija: {0}     Preveri po koncu: {1}",
            ["Shadow copy: {0}     Verify afterwards: {1}     Encrypted: {2}"] = "Senčna kopija: {0}     Preveri po koncu: {1}     Šifrirano: {2}",
            ["Some items need a look (MEDIUM). Open the report."] = "Nekaj postavk je treba pregledati (SREDNJE). Odpri poročilo.",
            ["Start backup"] = "Začni varnostno kopijo",
            ["Start deep scan"] = "Začni globoki pregled",
            ["Start quick scan"] = "Začni hitri pregled",
            ["Stop"] = "Ustavi",
            ["System disk - cannot be overwritten while Windows runs from it."] = "Sistemski disk - ni ga mogoče prepisati, dokler Windows teče z njega.",
            ["System disk."] = "Sistemski disk.",
            ["Take a Volume Shadow Copy first (a consistent image of a running Windows)"] = "Najprej naredi Volume Shadow Copy (skladna slika tekočega Windows)",
            ["Target disk"] = "Ciljni disk",
            ["The defaults are the safe choice. Turn on the schedule to be protected without thinking about it."] = "Privzete nastavitve so varna izbira. Vklopi urnik, da si zaščiten, ne da bi razmišljal o tem.",
            ["The scan did not finish ({0})."] = "Pregled se ni končal ({0}).",
            ["The start of a volume was overwritten (for example by a clone or restore onto this disk), so its file table is gone. Use 'Recover files' to pull the data out."] = "Začetek nosilca je bil prepisan (na primer s kloniranjem ali obnovitvijo na ta disk), zato je njegova razpredelnica datotek izgubljena. Uporabi 'Obnovi datoteke' za izvleček podatkov.",
            ["The system disk is not touched from here."] = "Sistemskega diska se od tu ne dotikamo.",
            ["The system disk was not found yet - open Home first."] = "Sistemski disk še ni bil najden - najprej odpri Domov.",
            ["Theme"] = "Tema",
            ["There is no other drive to keep the backups on. Connect one first."] = "Ni drugega diska za hrambo varnostnih kopij. Najprej priklopi enega.",
            ["This image is encrypted: choose its password file."] = "Ta slika je šifrirana: izberi njeno datoteko z geslom.",
            ["This is the source."] = "To je vir.",
            ["To continue type   {0}"] = "Za nadaljevanje vtipkaj   {0}",
            ["To:  {0}"] = "V:  {0}",
            ["Too small: the image is {0}."] = "Premajhen: slika je velika {0}.",
            ["Too small: the source is {0}."] = "Premajhen: vir je velik {0}.",
            ["Tools > Verify checks every block of an image against its checksum."] = "Orodje Preveri v razdelku Orodja preveri vsak blok slike glede na njeno kontrolno vsoto.",
            ["Type exactly: {0}"] = "Vtipkaj natančno: {0}",
            ["Unlock disk"] = "Odkleni disk",
            ["Unlocking the disk (see Activity)."] = "Odklepanje diska (glej Dejavnost).",
            ["Unpacks a .sga archive made here back into a folder."] = "Razpakira arhiv .sga, narejen tukaj, nazaj v mapo.",
            ["Verify"] = "Preveri",
            ["Verify an image"] = "Preveri sliko",
            ["Verify the copy afterwards"] = "Po koncu preveri kopijo",
            ["Verify the image when it is finished"] = "Ko je slika končana, jo preveri",
            ["What is happening right now?"] = "Kaj se dogaja ravno zdaj?",
            ["What to save"] = "Kaj shraniti",
            ["Where to save it"] = "Kam shraniti",
            ["The safe defaults are already chosen. Check them, then start - progress is shown live under Activity."] = "Varne privzete nastavitve so že izbrane. Preveri jih, nato začni - napredek je prikazan v živo pod Dejavnost.",
            ["Chosen for you: the drive with the most free space that is not the disk being saved. Change it if you like."] = "Izbrano zate: disk z največ prostega prostora, ki ni disk, ki ga shranjuješ. Spremeni, če želiš.",
            ["Write the rescue stick now"] = "Zapiši reševalni ključek zdaj",
            ["Your disks"] = "Tvoji diski",
            ["at"] = "ob",
            ["calculating..."] = "izračunavanje ...",
            ["deepscan.exe is not built. Run Build-All.ps1."] = "deepscan.exe ni zgrajen. Zaženi Build-All.ps1.",
            ["every Sunday"] = "vsako nedeljo",
            ["every day"] = "vsak dan",
            ["found"] = "najden",
            ["left"] = "preostane",
            ["missing"] = "manjka",
            ["monthly"] = "mesečno",
            ["no"] = "ne",
            ["not found"] = "ni najdeno",
            ["nothing found"] = "nič najdenega",
            ["of"] = "od",
            ["partition {0}  ({1} {2})"] = "particija {0}  ({1} {2})",
            ["rawimage.exe is not built. Run Build-All.ps1 first."] = "rawimage.exe ni zgrajen. Najprej zaženi Build-All.ps1.",
            ["running {0}"] = "teče {0}",
            ["sgarchive.exe is not built. Run Build-All.ps1."] = "sgarchive.exe ni zgrajen. Zaženi Build-All.ps1.",
            ["starts at {0}  size {1}"] = "se začne pri {0}  velikost {1}",
            ["unallocated space / partition table"] = "nedodeljen prostor / razpredelnica particij",
            ["weekly"] = "tedensko",
            ["yes"] = "da",
            ["{0}   next run: {1}   last run: {2}   last result: {3}"] = "{0}   naslednji zagon: {1}   zadnji zagon: {2}   zadnji rezultat: {3}",
            ["{0} holds no data."] = "{0} ne vsebuje podatkov.",
            ["{0} is not built. Run Build-All.ps1."] = "{0} ni zgrajen. Zaženi Build-All.ps1.",
            ["{0} not in any partition"] = "{0} ni v nobeni particiji",
            ["{0}: {1} used of {2}"] = "{0}: {1} uporabljenih od {2}",
        },
    };

    // Strings regrouped by language: {locale => {key => translation}}.
    private static readonly Dictionary<string, Dictionary<string, string>> Map =
        Strings.SelectMany(kv => kv.Value.Keys).Distinct()
            .ToDictionary(lang => lang, lang => Strings.Where(kv => kv.Value.ContainsKey(lang)).ToDictionary(kv => kv.Key, kv => kv.Value[lang]));

    /// <summary>
    /// Switches the active language. Codes are compared with ordinal, case-sensitive string
    /// equality and the default Dictionary comparer, so "de" is accepted while "DE" is ignored.
    /// Example: with Current at "en", Set("fr") stores "fr" and fires Changed; calling Set("fr")
    /// again returns at once; Set("xx") leaves Current at "fr". An unknown code is ignored without
    /// any report, so a caller can tell a rejection from success only by reading Current
    /// afterwards.
    /// </summary>
    public static void Set(string code)
    {
        // There are two early exits. Repeating the current code returns without raising a
        // redundant Changed. Any code other than "en" must be a language in Map, which holds every
        // locale that translates at least one key. "en" needs its own case because no Strings
        // entry carries an "en" translation, so Map has no "en" entry. A null code never equals
        // Current, which is never null, so it reaches Map.ContainsKey, and that throws
        // ArgumentNullException.
        if (code == Current || (code != "en" && !Map.ContainsKey(code))) return;
        // The new code is stored before the event is raised; swapping this line with the next
        // would let handlers redraw in the old language.
        Current = code;
        // The null-conditional call keeps Set working when nobody has subscribed. If a handler
        // throws, the exception propagates out of Set and the handlers after it in the invocation
        // list do not run, but Current has already been changed by then.
        Changed?.Invoke();
    }

    /// <summary>
    /// Looks up a static label by a stable key such as "nav.home", with the English wording
    /// supplied at the call site as the fallback. Example: T("nav.home", "Home") returns "Start"
    /// when Current is "de", "ホーム" for "ja" and "Home" for "en". "security.scan_incomplete" has
    /// only an "sl" translation, so every other locale returns the English argument for it. The key
    /// and the English text are independent: changing the English here does not affect any
    /// translation, and a mistyped key simply yields English in every language.
    /// </summary>
    public static string T(string key, string english)
    {
        // The lookup runs in two steps, first Map by locale and then the inner map by key. Map is
        // a static field built from Strings during type initialisation, and static initialisers
        // run in declaration order. Strings must therefore stay declared above Map; otherwise
        // building Map would meet a null Strings and throw while the type initialises. The "en"
        // test short-circuits both dictionary lookups.
        if (Current != "en" && Map.TryGetValue(Current, out var m) && m.TryGetValue(key, out var v))
            return v;
        // Reached when the locale is "en" or when the current locale has no translation for this
        // key. A key that other languages translate but Current does not also lands here.
        return english;
    }

    /// <summary>Translate by English text.</summary>
    public static string Tx(string english) =>
        TxMaps.TryGetValue(Current, out var m) && m.TryGetValue(english, out var v) ? v : english;
    /// <summary>
    /// Translates the English template first and only then formats it, so the lookup key is the raw
    /// pattern with its {0}-style placeholders, not the filled-in text. Example: Tf("Disk {0} is
    /// set to read-only.", 2) gives "Disk 2 je nastavljen samo za branje." under "sl" and "Disk 2
    /// is set to read-only." under "de", which has no TxMaps block. Tx matches the English exactly,
    /// including leading spaces and punctuation. It has no "en" special case; it simply finds no
    /// "en" map. Every translation must keep the same placeholder indices, because string.Format
    /// throws FormatException when an index is not below the number of args.
    /// </summary>
    public static string Tf(string english, params object[] args) => string.Format(Tx(english), args);
}
