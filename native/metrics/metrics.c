/*
 * Metrics library: the product's formula checker for metrics and criteria.
 * BaseMetricsDictionary (004) calls fnmetrics through DllImport("Metrics.dll"); Mono loads this
 * file as libMetrics.so. Strings from the caller arrive in UTF-8 (Mono's ANSI marshalling on
 * Unix); the dictionaries Prefics.csv, tables.csv and BuiltInMetrics.csv arrive as their raw
 * Windows-1251 bytes after the header lines, ended by a zero byte.
 *
 * Every formula and filter is parsed in the formula language of the editors (operators
 * + - * / := = <> < > <= >=, И ИЛИ НЕ СКОЛЬКО, the functions of the editor menus, numbers,
 * "strings", names and Prefix:Name). A name is a local set with := before it, a metric passed
 * in, or a built-in metric of the metric's table; Prefix:Name looks in the prefix's table.
 * need[] is widened to every metric that the needed ones depend on, and cycles are errors.
 */
#include <iconv.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { char *name; int table; } Named;
typedef struct { Named *v; int n, cap; } NamedList;

typedef struct {
	char *name, *formula, *filter;
	int table;
	int *deps, ndeps, capdeps;
} Entry;

typedef struct { char *s; size_t n, cap; } Buf;

typedef struct {
	NamedList prefixes, tables, builtins;
	Entry *entries;
	int count;
	Buf errors;
} Checker;

enum { T_END, T_NUM, T_STR, T_NAME, T_OP, T_BAD };
typedef struct { int kind; const char *s; int len; } Token;

typedef struct {
	Checker *ck;
	int self;
	const char *text, *what;
	Token tok;
	NamedList locals;
	int failed;
} Parser;

static const struct { const char *name; int min, max; } functions[] = {
	{"КОРЕНЬ", 1, 1}, {"КВАДРАТ", 1, 1}, {"МОДУЛЬ", 1, 1}, {"МИНИМУМ", 2, 64}, {"МАКСИМУМ", 2, 64},
	{"СТРОКА", 1, 1}, {"СТР", 2, 2}, {"ЧИСЛО", 1, 1}, {"ЦЕЛОЕ", 1, 1}, {"ЦЕНА", 1, 1},
	{"КОЛИЧЕСТВО", 1, 1}, {"ДРОБКОЛИЧЕСТВО", 1, 1}, {"ДЕНЬГИ", 1, 1},
	{"МИНПОВСЕМ", 1, 1}, {"МАКСПОВСЕМ", 1, 1}, {"СУММА", 1, 1}, {"СРЕДНЕЕ", 1, 1},
};

static void buf_add(Buf *b, const char *s, size_t n)
{
	if (b->n + n + 1 > b->cap) {
		b->cap = (b->n + n + 1) * 2;
		b->s = realloc(b->s, b->cap);
	}
	memcpy(b->s + b->n, s, n);
	b->n += n;
	b->s[b->n] = 0;
}

static void named_add(NamedList *l, const char *name, int len, int table)
{
	if (l->n == l->cap) {
		l->cap = l->cap ? l->cap * 2 : 16;
		l->v = realloc(l->v, l->cap * sizeof(Named));
	}
	l->v[l->n].name = strndup(name, len);
	l->v[l->n++].table = table;
}

static int named_find(const NamedList *l, const char *name, int len, int table)
{
	for (int i = 0; i < l->n; i++)
		if ((table < 0 || l->v[i].table == table) && (int)strlen(l->v[i].name) == len && !memcmp(l->v[i].name, name, len))
			return i;
	return -1;
}

static void named_free(NamedList *l)
{
	for (int i = 0; i < l->n; i++)
		free(l->v[i].name);
	free(l->v);
}

/* Windows-1251 bytes, up to the zero byte, as UTF-8. */
static char *from_cp1251(const char *raw)
{
	size_t inleft = raw ? strlen(raw) : 0, outleft = inleft * 3 + 1;
	char *out = calloc(outleft, 1), *in = (char *)raw, *o = out;
	iconv_t cd = iconv_open("UTF-8", "CP1251");
	if (cd != (iconv_t)-1) {
		iconv(cd, &in, &inleft, &o, &outleft);
		iconv_close(cd);
	}
	return out;
}

/* Reads the rows "field0;field1;..." of a dictionary: column nameCol is the name, tableCol the table id. */
static void load_dictionary(NamedList *l, const char *raw, int nameCol, int tableCol)
{
	char *text = from_cp1251(raw), *save = NULL;
	for (char *line = strtok_r(text, "\r\n", &save); line; line = strtok_r(NULL, "\r\n", &save)) {
		const char *fields[8] = {0};
		int lens[8] = {0}, n = 0;
		for (char *f = line; n < 8; n++) {
			char *end = strchr(f, ';');
			fields[n] = f;
			lens[n] = end ? (int)(end - f) : (int)strlen(f);
			if (!end) { n++; break; }
			f = end + 1;
		}
		if (n > nameCol && n > tableCol && lens[nameCol] > 0)
			named_add(l, fields[nameCol], lens[nameCol], atoi(fields[tableCol]));
	}
	free(text);
}

/* The i-th of the CR-ended entries of a list; a missing entry is empty. */
static char *entry_at(const char **cursor)
{
	const char *s = *cursor ? *cursor : "";
	const char *end = strchr(s, '\r');
	size_t n = end ? (size_t)(end - s) : strlen(s);
	*cursor = end ? end + 1 : s + n;
	return strndup(s, n);
}

static int is_name_char(unsigned char c)
{
	return c >= 0x80 || c == '_' || (c >= '0' && c <= '9') || ((c | 0x20) >= 'a' && (c | 0x20) <= 'z');
}

static Token lex(const char *p)
{
	Token t = {T_END, p, 0};
	while (*p == ' ' || *p == '\t' || *p == '\r' || *p == '\n')
		p++;
	t.s = p;
	unsigned char c = *p;
	if (!c)
		return t;
	if (c >= '0' && c <= '9') {
		t.kind = T_NUM;
		while ((*p >= '0' && *p <= '9') || (*p == '.' && p[1] >= '0' && p[1] <= '9'))
			p++;
	} else if (c == '"') {
		t.kind = T_STR;
		for (p++; *p && *p != '"'; p++)
			if (*p == '\\' && p[1])
				p++;
		if (*p)
			p++;
		else
			t.kind = T_BAD;
	} else if (is_name_char(c)) {
		t.kind = T_NAME;
		while (is_name_char((unsigned char)*p))
			p++;
	} else {
		t.kind = T_OP;
		if ((c == ':' && p[1] == '=') || (c == '<' && (p[1] == '>' || p[1] == '=')) || (c == '>' && p[1] == '='))
			p += 2;
		else if (strchr("+-*/(),;:=<>", c))
			p++;
		else {
			t.kind = T_BAD;
			p += c < 0x80 ? 1 : 0;
		}
	}
	t.len = (int)(p - t.s);
	return t;
}

static int is(const Token *t, const char *word)
{
	return (t->kind == T_OP || t->kind == T_NAME) && (int)strlen(word) == t->len && !memcmp(t->s, word, t->len);
}

static void next(Parser *ps)
{
	ps->tok = lex(ps->tok.s + ps->tok.len);
}

static void fail(Parser *ps, const char *fmt, ...)
{
	char msg[512], line[1024];
	va_list ap;
	if (ps->failed)
		return;
	ps->failed = 1;
	va_start(ap, fmt);
	vsnprintf(msg, sizeof msg, fmt, ap);
	va_end(ap);
	int pos = 1;
	for (const char *c = ps->text; c < ps->tok.s; c++)
		pos += ((unsigned char)*c & 0xC0) != 0x80;
	snprintf(line, sizeof line, "Метрика \"%s\", %s: %s (позиция %d)\n", ps->ck->entries[ps->self].name, ps->what, msg, pos);
	buf_add(&ps->ck->errors, line, strlen(line));
}

static void expect(Parser *ps, const char *op)
{
	if (is(&ps->tok, op))
		next(ps);
	else if (ps->tok.kind == T_END)
		fail(ps, "неожиданный конец, ожидается \"%s\"", op);
	else
		fail(ps, "ожидается \"%s\", а стоит \"%.*s\"", op, ps->tok.len, ps->tok.s);
}

static void add_dependency(Parser *ps, int target)
{
	Entry *e = &ps->ck->entries[ps->self];
	for (int i = 0; i < e->ndeps; i++)
		if (e->deps[i] == target)
			return;
	if (e->ndeps == e->capdeps) {
		e->capdeps = e->capdeps ? e->capdeps * 2 : 4;
		e->deps = realloc(e->deps, e->capdeps * sizeof(int));
	}
	e->deps[e->ndeps++] = target;
}

/* The first metric of that name (in the given table, when table >= 0), or -1. */
static int find_metric(Checker *ck, const char *name, int len, int table)
{
	for (int i = 0; i < ck->count; i++)
		if ((table < 0 || ck->entries[i].table == table) && (int)strlen(ck->entries[i].name) == len && !memcmp(ck->entries[i].name, name, len))
			return i;
	return -1;
}

static void expression(Parser *ps);

static int arguments(Parser *ps)
{
	int n = 0;
	expect(ps, "(");
	if (is(&ps->tok, ")")) {
		next(ps);
		return 0;
	}
	for (;;) {
		expression(ps);
		n++;
		if (ps->failed || !is(&ps->tok, ","))
			break;
		next(ps);
	}
	expect(ps, ")");
	return n;
}

static void name(Parser *ps)
{
	Token first = ps->tok;
	int table = ps->ck->entries[ps->self].table, metric;
	next(ps);
	if (is(&ps->tok, ":")) {
		int prefix = named_find(&ps->ck->prefixes, first.s, first.len, -1);
		if (prefix < 0) {
			ps->tok = first;
			fail(ps, "неизвестный префикс \"%.*s\"", first.len, first.s);
			return;
		}
		next(ps);
		if (ps->tok.kind != T_NAME) {
			fail(ps, "после \"%.*s:\" ожидается имя метрики", first.len, first.s);
			return;
		}
		Token second = ps->tok;
		table = ps->ck->prefixes.v[prefix].table;
		if ((metric = find_metric(ps->ck, second.s, second.len, table)) >= 0)
			add_dependency(ps, metric);
		else if (named_find(&ps->ck->builtins, second.s, second.len, table) < 0) {
			fail(ps, "неизвестное имя \"%.*s:%.*s\"", first.len, first.s, second.len, second.s);
			return;
		}
		next(ps);
	} else if (named_find(&ps->locals, first.s, first.len, -1) < 0) {
		if ((metric = find_metric(ps->ck, first.s, first.len, -1)) >= 0)
			add_dependency(ps, metric);
		else if (named_find(&ps->ck->builtins, first.s, first.len, table) < 0) {
			ps->tok = first;
			fail(ps, "неизвестное имя \"%.*s\"", first.len, first.s);
			return;
		}
	}
	if (is(&ps->tok, "("))
		arguments(ps);
}

static void primary(Parser *ps)
{
	Token t = ps->tok;
	if (t.kind == T_NUM || t.kind == T_STR) {
		next(ps);
	} else if (is(&t, "(")) {
		next(ps);
		expression(ps);
		expect(ps, ")");
	} else if (t.kind == T_NAME && !is(&t, "И") && !is(&t, "ИЛИ") && !is(&t, "НЕ") && !is(&t, "СКОЛЬКО")) {
		for (size_t i = 0; i < sizeof functions / sizeof functions[0]; i++)
			if (is(&t, functions[i].name)) {
				next(ps);
				int n = arguments(ps);
				if (!ps->failed && (n < functions[i].min || n > functions[i].max)) {
					ps->tok = t;
					fail(ps, "у функции %s неверное число аргументов: %d", functions[i].name, n);
				}
				return;
			}
		name(ps);
	} else if (t.kind == T_END) {
		fail(ps, "неожиданный конец, ожидается операнд");
	} else if (t.kind == T_BAD) {
		fail(ps, t.s[0] == '"' ? "незакрытая строка" : "недопустимый символ \"%.1s\"", t.s);
	} else {
		fail(ps, "ожидается операнд, а стоит \"%.*s\"", t.len, t.s);
	}
}

static void unary(Parser *ps)
{
	if (is(&ps->tok, "-") || is(&ps->tok, "+") || is(&ps->tok, "СКОЛЬКО")) {
		next(ps);
		unary(ps);
	} else
		primary(ps);
}

static void binary(Parser *ps, int level)
{
	static const char *ops[][7] = {
		{"ИЛИ"}, {"И"}, {NULL}, {"=", "<>", "<", ">", "<=", ">="}, {"+", "-"}, {"*", "/"},
	};
	if (level == 6) {
		unary(ps);
		return;
	}
	if (level == 2) {  /* НЕ */
		if (is(&ps->tok, "НЕ")) {
			next(ps);
			binary(ps, 2);
		} else
			binary(ps, 3);
		return;
	}
	binary(ps, level + 1);
	for (int again = 1; again && !ps->failed;) {
		again = 0;
		for (int i = 0; ops[level][i]; i++)
			if (is(&ps->tok, ops[level][i])) {
				next(ps);
				binary(ps, level + 1);
				again = level != 3;  /* comparisons do not chain */
				break;
			}
	}
}

static void expression(Parser *ps)
{
	if (!ps->failed)
		binary(ps, 0);
}

/* A text is "Name := expression" statements, each optionally ended by ';', then the result expression. */
static void check_text(Checker *ck, int self, const char *text, const char *what, int mayBeEmpty)
{
	Parser ps = {ck, self, text, what};
	ps.tok = lex(text);
	if (ps.tok.kind == T_END) {
		if (!mayBeEmpty)
			fail(&ps, "пустой текст");
		return;
	}
	for (;;) {
		Token t = ps.tok, after = lex(t.s + t.len);
		if (t.kind == T_NAME && is(&after, ":=")) {
			ps.tok = after;
			next(&ps);
			expression(&ps);
			named_add(&ps.locals, t.s, t.len, 0);
		} else {
			expression(&ps);
			if (is(&ps.tok, ";"))
				next(&ps);
			if (!ps.failed && ps.tok.kind != T_END)
				fail(&ps, ps.tok.kind == T_BAD ? "недопустимый символ \"%.*s\"" : "лишний текст \"%.*s\"", ps.tok.len ? ps.tok.len : 1, ps.tok.s);
			break;
		}
		if (ps.failed)
			break;
		if (is(&ps.tok, ";"))
			next(&ps);
		if (ps.tok.kind == T_END) {
			fail(&ps, "нет выражения после присваиваний");
			break;
		}
	}
	named_free(&ps.locals);
}

/* Reports each cycle through entry i once: state 0 = not seen, 1 = on the path, 2 = done. */
static void find_cycles(Checker *ck, int i, int *state, int *path, int depth)
{
	state[i] = 1;
	path[depth] = i;
	for (int d = 0; d < ck->entries[i].ndeps; d++) {
		int j = ck->entries[i].deps[d];
		if (state[j] == 0)
			find_cycles(ck, j, state, path, depth + 1);
		else if (state[j] == 1) {
			const char *head = "Циклическая зависимость метрик: ";
			buf_add(&ck->errors, head, strlen(head));
			int k = depth;
			while (path[k] != j)
				k--;
			for (; k <= depth; k++) {
				buf_add(&ck->errors, ck->entries[path[k]].name, strlen(ck->entries[path[k]].name));
				buf_add(&ck->errors, " -> ", 4);
			}
			buf_add(&ck->errors, ck->entries[j].name, strlen(ck->entries[j].name));
			buf_add(&ck->errors, "\n", 1);
		}
	}
	state[i] = 2;
}

/* Writes s into the caller's string buffer, whose length is the room there is (the callers pre-fill it). */
static void put_string(char **out, const char *s)
{
	if (!out)
		return;
	size_t n = strlen(s);
	if (!*out) {
		*out = strdup(s);
		return;
	}
	size_t room = strlen(*out);
	if (n > room) {
		n = room;
		while (n > 0 && ((unsigned char)s[n] & 0xC0) == 0x80)
			n--;
	}
	memcpy(*out, s, n);
	(*out)[n] = 0;
}

void fnmetrics(const char *prefixCsv, const char *tablesCsv, const char *builtInCsv,
               int count, const char *names, const int *types, const char *formulas, const char *filters,
               const int *masks, const int *tableIds, int *need,
               char **bimNames, char **errString, int *res)
{
	Checker ck = {0};
	(void)types;
	(void)masks;
	load_dictionary(&ck.prefixes, prefixCsv, 0, 1);
	load_dictionary(&ck.tables, tablesCsv, 1, 0);
	load_dictionary(&ck.builtins, builtInCsv, 0, 4);
	if (count < 0)
		count = 0;
	ck.count = count;
	ck.entries = calloc(count + 1, sizeof(Entry));
	for (int i = 0; i < count; i++) {
		ck.entries[i].name = entry_at(&names);
		ck.entries[i].formula = entry_at(&formulas);
		ck.entries[i].filter = entry_at(&filters);
		ck.entries[i].table = tableIds ? tableIds[i] : 0;
	}
	buf_add(&ck.errors, "", 0);
	for (int i = 0; i < count; i++) {
		int known = 0;
		for (int t = 0; t < ck.tables.n; t++)
			known |= ck.tables.v[t].table == ck.entries[i].table;
		if (!known) {
			char line[512];
			snprintf(line, sizeof line, "Метрика \"%s\": неизвестная таблица %d\n", ck.entries[i].name, ck.entries[i].table);
			buf_add(&ck.errors, line, strlen(line));
		}
		check_text(&ck, i, ck.entries[i].formula, "формула", 0);
		check_text(&ck, i, ck.entries[i].filter, "фильтр", 1);
	}

	int *state = calloc(count + 1, sizeof(int)), *path = calloc(count + 1, sizeof(int));
	for (int i = 0; i < count; i++)
		if (!state[i])
			find_cycles(&ck, i, state, path, 0);
	/* need[]: everything reachable from the entries asked for */
	int *queue = path, head = 0, tail = 0;
	for (int i = 0; need && i < count; i++)
		if (need[i])
			queue[tail++] = i;
	while (need && head < tail)
		for (int d = 0, i = queue[head++]; d < ck.entries[i].ndeps; d++)
			if (!need[ck.entries[i].deps[d]]) {
				need[ck.entries[i].deps[d]] = 1;
				queue[tail++] = ck.entries[i].deps[d];
			}

	Buf bim = {0};
	buf_add(&bim, "", 0);
	for (int i = 0; i < ck.builtins.n; i++) {
		if (named_find(&ck.builtins, ck.builtins.v[i].name, strlen(ck.builtins.v[i].name), -1) != i)
			continue;
		if (bim.n)
			buf_add(&bim, "\r", 1);
		buf_add(&bim, ck.builtins.v[i].name, strlen(ck.builtins.v[i].name));
	}
	if (ck.errors.n && ck.errors.s[ck.errors.n - 1] == '\n')
		ck.errors.s[--ck.errors.n] = 0;
	put_string(bimNames, bim.s);
	put_string(errString, ck.errors.s);
	if (res)
		*res = ck.errors.n == 0;

	for (int i = 0; i < count; i++) {
		free(ck.entries[i].name);
		free(ck.entries[i].formula);
		free(ck.entries[i].filter);
		free(ck.entries[i].deps);
	}
	free(ck.entries);
	free(state);
	free(path);
	free(bim.s);
	free(ck.errors.s);
	named_free(&ck.prefixes);
	named_free(&ck.tables);
	named_free(&ck.builtins);
}
